/*
 * Maps a ProviderType to a new provider: DA, FB, GC and AMAZON each get their own class, and any
 * other value logs an error and returns null, which callers must check.
 */
using System;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

public class ProviderFactory
{
    public ProviderFactory()
	{}

    public static INetworkProvider CreateProvider(ProviderType type)
    {
        switch (type)
        {
            case ProviderType.DA:
                return new RenrevelProvider();

            case ProviderType.FB:
                return new FacebookProvider();

            case ProviderType.GC:
                return new GameCenterProvider();

            case ProviderType.AMAZON:
                return new GameCircleProvider();

            default:
                Logger.LogError("Invalid provider type");
                return null;
        }
    }
}
