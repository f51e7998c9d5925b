/*
 * Binds the generic API connection to JsonData and Account.
 */
using JsonFx.Json;

using ClientSDK.Renrevel;
using ClientSDK.Utils;

public class DAAPIConnection : APIConnection<JsonData, Account> {
	public DAAPIConnection(ServicesConfig config) : base(config) { }
}
