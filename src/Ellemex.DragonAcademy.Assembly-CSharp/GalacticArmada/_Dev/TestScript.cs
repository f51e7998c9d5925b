/*
 * Each time the left mouse button is released, spawns a pooled effect object at the cursor's world
 * position.
 */
using UnityEngine;
using System.Collections;

public class TestScript : MonoBehaviour
{
    private bool _buttonDown = false;

    public void Update()
    {
        // True only on the first frame after the button is let go.
        if (!Input.GetMouseButton(0) && _buttonDown == true)
        {
            StartCoroutine(CreateEffect());
        }

        _buttonDown = Input.GetMouseButton(0);
    }

    private IEnumerator CreateEffect()
    {
        Debug.Log("CreateEffect");

        ObjectPool pool = ObjectPool.GetInstance("TestPool");
        GameObject obj = pool.Instantiate("pop_egg_white_v01", null);
        Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Z is flattened to 0.
        obj.transform.position = new Vector3(pos.x, pos.y, 0);
        yield break;
    }
}
