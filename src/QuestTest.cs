/*
 * A test row that loads a fixed background prefab under its holder and pushes the row back in
 * depth.
 */
using System;
using UnityEngine;

public class TestScrollItem : RowBase<Quest>
{
    private const float MASK_SCALE_RATIO = 1f;
    
    private Quest _quest;

    public GameObject TestBgHolder;
    
    public override void Awake()
    {
        base.Awake();
    }

    public override void Load(Quest quest)
    {
        if (quest == null)
        {
            return;
        }

        _quest = quest;

        //load maps
        String bgTextureString = "Prefabs/Quests/Maps/RedTest";
        // Instantiated from a fixed Resources path and placed 10 units toward the camera inside
        // TestBgHolder.
        GameObject bgHolder = (GameObject)GameObject.Instantiate(Resources.Load(bgTextureString));
        bgHolder.transform.parent = TestBgHolder.transform;
        bgHolder.transform.localPosition = new Vector3(0f, 0f, -10f);

        // Keeps the row's x and y and sets only its depth to -29.
        gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, -29f);

    }

    public void Update()
    {
    }
}
