/*
 * Snapshots a SimpleSprite's pixel rectangle so that a later DidChange can detect edits. Mirror
 * must run first, and both methods throw InvalidCastException for other sprite types.
 */
using UnityEngine;

public class SimpleSpriteMirror : SpriteRootMirror
{
    public Vector2 lowerLeftPixel;    
    public Vector2 pixelDimensions;

    public SimpleSpriteMirror() { }

    public override void Mirror(SpriteRoot s) 
    {
        base.Mirror(s);
        
        SimpleSprite simpleSprite = (SimpleSprite) s;
        
        lowerLeftPixel      = simpleSprite.lowerLeftPixel;        
        pixelDimensions     = simpleSprite.pixelDimensions;
    }
    
    /// <summary>
    /// The base comparison runs first and short-circuits. A changed rectangle both reports the
    /// change and invalidates the sprite's UVs.
    /// </summary>
    public override bool DidChange(SpriteRoot s) 
    {
        if (base.DidChange(s)) return true;

        SimpleSprite simpleSprite    = (SimpleSprite) s;
        
        if (simpleSprite . lowerLeftPixel   != lowerLeftPixel) { 
            s.uvsInitialized = false;
            return true; 
        }
        if (simpleSprite . pixelDimensions  != pixelDimensions) { 
            s.uvsInitialized = false;
            return true; 
        }
        return false;
    }
}
