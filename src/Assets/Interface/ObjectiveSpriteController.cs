/*
 * Builds a single icon sprite for an objective and keeps it as a child of this object. Setting
 * Objective destroys the previous icon and then runs the builder for score, tile or cell-feature
 * objectives, if one applies. The builder picks a prefab, instantiates it, chooses a frame and
 * sets its local position and scale. Scale then multiplies whatever icon currently exists. For an
 * objective of any other kind, no new sprite is created.
 */
using System;
using UnityEngine;

public class ObjectiveSpriteController : MonoBehaviour
{
    public GameObject ScorePrefab;

    public GameObject[] TilePrefabs;

    public GameObject[] CellFeaturePrefabs;

    /// <summary>
    /// The icon made by the most recent Configure; Scale and the next Configure act on it.
    /// </summary>
    private PackedSprite _sprite;

    public BaseObjective Objective
    {
        set { Configure(value); }
    }

    public void Scale(float scale)
    {
        if (_sprite != null)
        {
            // Multiplies rather than sets, so the effect compounds with the builder's scale: a
            // tile icon at 0.8 scaled by 1.5 ends at 1.2, and one scaled by 0.5 ends at 0.4.
            _sprite.transform.localScale *= scale;
        }
    }

    private void Configure(BaseObjective objective)
    {
        // Removes the earlier icon so that repeated assignments replace it instead of piling up
        // children.
        if (_sprite != null)
        {
            Destroy(_sprite.gameObject);
        }

        if (objective is ScoreObjective)
            ConfigureObjective((ScoreObjective)objective);

        if (objective is TileObjective)
            ConfigureObjective((TileObjective)objective);

        if (objective is CellFeatureObjective)
            ConfigureObjective((CellFeatureObjective)objective);
    }

    private void ConfigureObjective(ScoreObjective objective)
    {
        var go = (GameObject)Instantiate(ScorePrefab);

        _sprite = go.GetComponent<PackedSprite>();

        _sprite.transform.parent = transform;
        _sprite.transform.localPosition = Vector3.zero;
        // Score icons rest at half size, while tile and cell-feature icons use 0.8.
        _sprite.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);        
    }

    private void ConfigureObjective(CellFeatureObjective objective)
    {
        // The prefab comes from CellFeaturePrefabs indexed by the feature's numeric value, so the
        // array order must follow the enum.
        _sprite = CreateCellFeatureSprite(objective.Feature);

        // Features not listed here keep whatever frame the prefab starts on.
        switch (objective.Feature)
        {
            case CellFeature.CREEP_FACTORY:
                _sprite.SetFrame(1, 0);
                break;
            case CellFeature.CREEP:
                _sprite.SetFrame(0, 4);
                break;
            case CellFeature.CAGE:
                _sprite.SetFrame(0, 0);
                break;
            case CellFeature.GOO:
                _sprite.SetFrame("Idle2", 0);
                break;
            case CellFeature.WALL:
                _sprite.SetFrame(2, 0);
                break;
        }

        _sprite.transform.parent = transform;
        _sprite.transform.localPosition = Vector3.zero;
        _sprite.transform.localScale = Vector3.one * 0.8f;
    }

    private void ConfigureObjective(TileObjective objective)
    {
        var type = objective.Type;
        // MATCH3 is drawn with the BASIC prefab and frames.
        if (type == TileType.MATCH3)
        {
            type = TileType.BASIC;
        }

        _sprite = CreateTileSprite(type);

        switch (type)
        {
            case TileType.BASIC:
            case TileType.HBOMB:
            case TileType.VBOMB:
            case TileType.ABOMB:
            case TileType.CHARM:
            case TileType.TIMEBOMB:
            case TileType.LOCK:
            case TileType.KEY:
                // The faction's numeric value is the frame index for these types, so the sprite
                // sheet order must follow the faction enum.
                _sprite.SetFrame(0, (int)objective.Faction);
                break;
            case TileType.FBOMB:
            case TileType.BLOCK:
            case TileType.GIFT:
                _sprite.SetFrame(0, 0);
                break;
        }        

        _sprite.transform.parent = transform;
        _sprite.transform.localPosition = Vector3.zero;
        _sprite.transform.localScale = Vector3.one * 0.8f;
    }

    private PackedSprite CreateCellFeatureSprite(CellFeature feature)
    {
        // A feature value beyond the array length throws an index exception.
        var prefab = CellFeaturePrefabs[(int)feature];
        return CreateSprite(prefab);
    }

    private PackedSprite CreateTileSprite(TileType type)
    {
        var prefab = TilePrefabs[(int)type];
        return CreateSprite(prefab);
    }

    /// <summary>
    /// Returns the PackedSprite of a fresh instance; the callers parent, position and scale it.
    /// </summary>
    private PackedSprite CreateSprite(GameObject prefab)
    {
        var go = (GameObject)Instantiate(prefab);
        var sprite = go.GetComponent<PackedSprite>();

        return sprite;
    }
}
