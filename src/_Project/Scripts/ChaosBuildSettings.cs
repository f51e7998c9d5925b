/// <summary>
/// What the build stamps into Config/ChaosBuildSettings: its version and whether it is the Amazon store's build.
/// </summary>
public class ChaosBuildSettings
{
    public string BuildVersion;
    public bool IsAmazonBuild;
}
