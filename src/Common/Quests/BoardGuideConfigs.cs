/*
 * Parameter shapes for the guide actions; BoardGuideManager fills them from each action's
 * parameter dictionary with JsonReader.CoerceType.
 */
using ClientSDK.Renrevel;

public class GlowTileGuide
{
    /// <summary>
    /// Positions listed here feed the grid helpers in BoardGuideManager.
    /// </summary>
    public GridPosition[] GridPositions { get; private set; }
}

public class EnableTilesGuide
{
    /// <summary>
    /// The first two positions also set where the swap arrows point.
    /// </summary>
    public GridPosition[] GridPositions { get; private set; }
}

public class SpotlightTilesGuide
{
	public GridPosition[] GridPositions { get; private set; }
}

/// <summary>
/// The image name is joined to BasicImagePath by the manager before use.
/// </summary>
public class BasicDialogGuideConfig : DialogGuideConfig
{
	public string Text { get; private set;}
	public string Image { get; private set;}
}

public class ComboDialogGuideConfig : DialogGuideConfig
{
    public string TopText { get; private set; }
    public string TopImage { get; private set; }
    public string BottomText { get; private set; }
    public string BottomImage { get; private set; }
}

public class UnlockedDialogGuideConfig : DialogGuideConfig
{
    public ProductId Product { get; private set; }
    public string Title { get; private set; }
    public string Subtitle { get; private set; }
    public string Image { get; private set; }
}

/// <summary>
/// Base settings for guide dialogs; basic dialogs use all of them, while combo dialogs read only
/// VerticalAlignOffset, AnywhereCloses and IsModal.
/// </summary>
public class DialogGuideConfig
{
	public float VerticalAlignOffset { get; private set;}
	public bool IsModal { get; private set;}
	public bool SkipAvailable { get; private set;}
	public bool AnywhereCloses { get; private set;}
	public bool ShowAnywhereText { get; private set; }
	public bool LimitInputToDialogs {get; private set;}
	public float BgAlpha { get; private set;}
    /// <summary>
    /// Names a CallbackGuideSet to run when a basic dialog is hidden.
    /// </summary>
    public string CallbackId { get; private set; }
}

public class DropTileNextMoveGuide
{
	public TileType TileType { get; private set;}
	public GameFaction TileFaction { get; private set;}
}

public class HintsGuide
{
    public bool Enabled { get; private set; }
}

public class GlowBoosterGuide
{
    /// <summary>
    /// Turned into a BoosterType by Utils.GetBoosterEnumByValue.
    /// </summary>
    public int Index { get; private set; }
}
