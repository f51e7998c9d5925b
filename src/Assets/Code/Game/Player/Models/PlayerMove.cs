/*
 * Represents a move as an unordered pair of grid cells, so equality and hashing treat swapped
 * cells as the same move.
 */
using UnityEngine;

public class PlayerMove
{
    public PlayerMove(GridCell cell1, GridCell cell2)
    {
        Cell1 = cell1;
        Cell2 = cell2;
    }

    public GridCell Cell1 { get; private set; }
    public GridCell Cell2 { get; private set; }

    public override string ToString()
    {
        return string.Format("[PlayerMove: Cell1={0}, Cell2={1}]", Cell1.GridPosition, Cell2.GridPosition);
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (obj is PlayerMove)
        {
            return Equals((PlayerMove)obj);
        }
        return false;
    }

    public bool Equals(PlayerMove move)
    {
        if (move == null)
        {
            return false;
        }

        // Either order matches, so a move from A to B equals one from B to A.
        return (move.Cell1 == Cell1 && move.Cell2 == Cell2) ||
               (move.Cell1 == Cell2 && move.Cell2 == Cell1);
    }

    public override int GetHashCode()
    {
        GridCell a = Cell1;
        GridCell b = Cell2;
        // Ordering the pair by grid position before mixing makes the hash independent of cell
        // order, matching Equals; without it (A,B) and (B,A) could hash differently.
        if (a.GridPosition.CompareTo(b.GridPosition) > 0)
        {
            GridCell tmp = a;
            a = b;
            b = tmp;
        }

        return a.GetHashCode() * 7 ^ b.GetHashCode();
    }
}
