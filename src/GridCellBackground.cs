/*
 * Colours four quadrant sprites of a grid cell with translucent white and picks each quadrant's
 * frame from this cell's active state and the two neighbours that quadrant touches.
 */
using UnityEngine;

public class GridCellBackground : MonoBehaviour
{
	public PackedSprite[] Quadrants;

	public GridCellBackground()
	{
	}

	public void Configure(bool isActive, GridCell[] neighbors)
	{
		for(var i = 0; i < 4; i++)
		{
			var frame = 0;
			var quadrant = Quadrants[i];
			quadrant.SetColor(new Color(1f,1f,1f, .65f));
			var neighborOne = neighbors[i];
			// Quadrant i pairs neighbours i and i+1, wrapping 3 to 0; an active cell shows frame 3
			// if either connects, else 1, and an inactive cell shows frame 2 only when both
			// connect.
			var neighborTwo = neighbors[(i + 1) % 4];
			var canConnectOne = neighborOne != null && neighborOne.IsEnabled && neighborOne.IsActive;
			var canConnectTwo = neighborTwo != null && neighborTwo.IsEnabled && neighborTwo.IsActive;
			if (isActive)
			{
				if (!canConnectOne && !canConnectTwo)
				{
					frame = 1;
				}
				else
				{
					frame = 3;
				}
			}
			else
			{
				if (canConnectOne && canConnectTwo)
				{
					frame = 2;
				}
				else
				{
					frame = 0;
				}
			}

			quadrant.SetFrame(0, frame);
	
		}
	}
}
