/// <summary>
/// Axis along the grid.
/// </summary>
public enum GridAxis { HORIZONTAL, VERTICAL }
