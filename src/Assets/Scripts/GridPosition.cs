using System;

/// <summary>
/// A cell's column (X) and row (Y) on the board; equal positions are equal keys.
/// </summary>
public class GridPosition : IComparable<GridPosition>
{
  public GridPosition(int x, int y)
  {
    X = x;
    Y = y;
  }

  public int X { get; private set; }
  public int Y { get; private set; }

  /// <summary>
  /// The next position in a direction (up is +Y, right is +X), on the board or not.
  /// </summary>
  public GridPosition Neighbor(GridDirection direction)
  {
    switch (direction)
    {
      case GridDirection.UP:
        return new GridPosition(X, Y + 1);
      case GridDirection.DOWN:
        return new GridPosition(X, Y - 1);
      case GridDirection.LEFT:
        return new GridPosition(X - 1, Y);
      default:
        return new GridPosition(X + 1, Y);
    }
  }

  public int CompareTo(GridPosition other)
  {
    if (other == null)
    {
      return 1;
    }
    return (Y != other.Y) ? Y.CompareTo(other.Y) : X.CompareTo(other.X);
  }

  public override bool Equals(object obj)
  {
    GridPosition other = obj as GridPosition;
    return other != null && other.X == X && other.Y == Y;
  }

  public override int GetHashCode()
  {
    return (X * 397) ^ Y;
  }

  public override string ToString()
  {
    return string.Format("({0}, {1})", X, Y);
  }
}
