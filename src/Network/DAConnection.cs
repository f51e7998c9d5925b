using ClientSDK.Renrevel;

/// <summary>
/// The app root object's web API connection: the concrete component of the SDK's generic APIConnection for
/// Dragon Academy's accounts, as Unity attaches only non-generic scripts. DragonAcademyController gives it its config.
/// </summary>
public class DAConnection : APIConnection<JsonData, Account> {
}
