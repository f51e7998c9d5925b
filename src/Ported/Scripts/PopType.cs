/// <summary>
/// Pop types available for tiles.
/// </summary>
public enum PopType { MATCH, SWAP, SPECIAL, NEIGHBOR, BOOSTER, NONE, USER_PATH }
