/*
 * Dragon treat shown in its faction's frame: it flies to a target point, bursts into a
 * faction-specific pop effect, and destroys itself. Tile.CreateTreat creates it, and ProcessPop
 * sends it toward the dragon's mouth.
 */
using UnityEngine;
using System.Collections;

public class Treat : BaseScript
{
    public GameObject[] PopPrefabs;
    public PackedSprite Sprite;

    private GameFaction _faction = GameFaction.NONE;
    public GameFaction Faction
    {
        get { return _faction; }
        set { _faction = value; UpdateAnimation(); }
    }

    protected void UpdateAnimation()
    {
        // Picks the frame from the "Faction" animation by the enum's integer value, like
        // Tile.UpdateAnimation.
        Sprite.SetFrame("Faction", (int)_faction);
    }

    /// <summary>
    /// Moves to the target over 0.75 s with sine easing in and out, and waits until it arrives
    /// before bursting.
    /// </summary>
    public IEnumerator MoveAndDie(Vector3 target)
    {
        Hashtable args = iTween.Hash(new object[] {
                "position", target,
                "time", 0.75f,
                "easetype", iTween.EaseType.easeInOutSine.ToString()
            });

        yield return StartAndWaitFor(iTween.MoveTo(this.gameObject, args));

        int factionidx = (int)Faction;
        // A faction with no prefab at its index gives no burst, but the treat is still destroyed.
        if (factionidx < PopPrefabs.Length)
        {
            Instantiate(PopPrefabs[factionidx], transform.position, Quaternion.identity);
        }
        Destroy(gameObject);
    }
}
