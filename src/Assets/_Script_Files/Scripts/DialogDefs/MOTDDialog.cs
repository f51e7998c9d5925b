/*
 * Shows a message-of-the-day image with a call-to-action button, shrinking the image to fit
 * MaxSize, and returns true for the button or false for close.
 */
using UnityEngine;

public class MOTDDialogData
{
	public MOTD MOTD;
    public Texture2D Image;
}

public class MOTDDialog : BaseDialog<MOTDDialogData, bool>
{
	public SimpleSprite Image;
	public SpriteText ButtonText;
	public Vector2 MaxSize;

	public override void Configure(MOTDDialogData data)
	{
		// Make sure the size is not larger than what the sprite can hold.
		Texture2D tex = data.Image;
		Vector2 size = new Vector2(tex.width, tex.height);
		float xdiff = size.x - MaxSize.x;
		float ydiff = size.y - MaxSize.y; 
		// Scales by the axis that overflows most so both axes fit and the aspect ratio holds.
		// Example: 600x300 with MaxSize 400x400 gives xdiff 200, ydiff -100, resizemod 400/600,
		// final 400x200.
		if (xdiff > 0 || ydiff > 0)
		{
			float resizemod = 1f;
			if (ydiff > xdiff)
			{
				resizemod = this.MaxSize.y / size.y;
			}
			else
			{
				resizemod = this.MaxSize.x / size.x;
			}
			
			size *= resizemod;
		}
		
		SimpleSprite img = Image.GetComponent<SimpleSprite>();
		img.SetTexture(tex);
		img.SetSize(size.x, size.y);
		img.SetPixelDimensions(size);
		// Uses the texture's own height, not the scaled size.
		img.SetLowerLeftPixel(0, tex.height-1);

		ButtonText.Text = data.MOTD.ButtonText;
	}

	public void OnCTA()
	{
		_result = true;
		AnimateOut();
	}

	public void OnClose()
	{
		_result = false;
		AnimateOut();
	}
}
