/*
 * Shows a temporary text that appears after an optional delay, drifts vertically, scales and fades
 * out over one animation time, then destroys itself. It has two entry points: one shows a fixed
 * message, and the other shows a number that counts up from zero. Both static DisplayText
 * overloads share one cached default prefab and one parent object. Each creates an instance, sets
 * its timing, scales and drift, and calls the matching Display, which clears the text and starts
 * the matching coroutine.
 */
using UnityEngine;
using System.Collections;

public class FloatingText_NoShadow : MonoBehaviour
{
    /// <summary>
    /// Default prefab loaded on first use by either overload and reused afterwards.
    /// </summary>
    static private GameObject _prefab;

    /// <summary>
    /// Parent object shared by every instance of this type, created when first needed.
    /// </summary>
    static private Transform _root;

    public SpriteText Text;
    public Vector3 MoveBy = new Vector3(0, 0, 0);
    public Vector3 InitialScale = new Vector3(1f, 1f, 1f);
    public Vector3 ScaleBy = new Vector3(1.5f, 1.5f, 1f);
    public float AnimTime = 1f;

    /// <summary>
    /// drift sets the vertical travel in steps of 48 units; zero leaves the text in place and
    /// negative values move it down.
    /// </summary>
    static public void DisplayText(string message, 
                                   Color tint, 
                                   Vector3 position, 
                                   float delay      = 0, 
                                   float startScale = 3f, 
                                   float endScale   = 1.5f, 
                                   float animTime   = 1f, 
                                   int   drift      = 0,
                                   GameObject prefab = null)
    {
        if (_prefab == null)
        {
            _prefab = (GameObject)Resources.Load("Prefabs/FloatingText_NoShadow", typeof(GameObject));
            if (_prefab == null)
            {
                Debug.Log("Could not find FloatingText_NoShadow prefab");
                return;
            }
        }

        if (prefab == null)
        {
            prefab = _prefab;
        }

        if (_root == null)
        {
            _root = new GameObject("FloatingText_NoShadows").transform;
        }

        var textObject = (GameObject)Instantiate(prefab);

        textObject.transform.parent = _root;
        textObject.transform.position = position;
        textObject.transform.localScale = prefab.transform.localScale;
        textObject.name = "FloatingText_NoShadow [" + message + "]";

        var floatingText = textObject.GetComponent<FloatingText_NoShadow>();
        floatingText.AnimTime = animTime;
        floatingText.InitialScale = new Vector3(startScale, startScale, 1f);
        floatingText.ScaleBy = new Vector3(endScale, endScale, 1f);
        // With drift 2 the text moves up 96 units over AnimTime.
        floatingText.MoveBy = new Vector3(0, (float)drift*48f, 0);

        floatingText.Display(message, tint, delay);
    }

    /// <summary>
    /// Shows a count that runs from 0 up to count. The object name stays "[0]" because the final
    /// number is written only during the animation.
    /// </summary>
    static public void DisplayText(int count,
                               Color tint,
                               Vector3 position,
                               float delay = 0,
                               float startScale = 3f,
                               float endScale = 1.5f,
                               float animTime = 1f,
                               int drift = 0,
                               GameObject prefab = null)
    {
        if (_prefab == null)
        {
            _prefab = (GameObject)Resources.Load("Prefabs/FloatingText_NoShadow", typeof(GameObject));
            if (_prefab == null)
            {
                Debug.Log("Could not find FloatingText_NoShadow prefab");
                return;
            }
        }

        if (prefab == null)
        {
            prefab = _prefab;
        }

        if (_root == null)
        {
            _root = new GameObject("FloatingText_NoShadows").transform;
        }

        var textObject = (GameObject)Instantiate(prefab);

        textObject.transform.parent = _root;
        textObject.transform.position = position;
        textObject.transform.localScale = prefab.transform.localScale;
        textObject.name = "FloatingText_NoShadow [0]";

        var floatingText = textObject.GetComponent<FloatingText_NoShadow>();
        floatingText.AnimTime = animTime;
        floatingText.InitialScale = new Vector3(startScale, startScale, 1f);
        floatingText.ScaleBy = new Vector3(endScale, endScale, 1f);
        floatingText.MoveBy = new Vector3(0, (float)drift * 48f, 0);

        floatingText.Display(count, tint, delay);
    }

    private void Display(string message, Color tint, float delay)
    {
        Text.Text = string.Empty;
        Text.Color = tint;
        Text.transform.localScale = InitialScale;

        StartCoroutine(DisplayCo(message, delay));
    }

    /// <summary>
    /// Like the message overload, it clears the text until the delay has passed.
    /// </summary>
    private void Display(int count, Color tint, float delay)
    {
        Text.Text = string.Empty;
        Text.Color = tint;
        Text.transform.localScale = InitialScale;

        StartCoroutine(DisplayCo(count, delay));
    }

    private IEnumerator DisplayCo(string message, float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        Text.Text = message;
        // Only the text child moves and scales here, and the root object stays where it was
        // placed.
        StartCoroutine(iTween.MoveBy(Text.gameObject, MoveBy, AnimTime));
        StartCoroutine(iTween.ScaleTo(Text.gameObject, ScaleBy, AnimTime));
        Fade(Text.Color, ColorWithAlpha(Text.Color, 0f), AnimTime, "UpdateAlpha");
        yield return new WaitForSeconds(AnimTime);
        Destroy(gameObject);
    }

    private IEnumerator DisplayCo(int count, float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // The count starts at 0, then CountUp rewrites the text as the value rises.
        Text.Text = "0";
        StartCoroutine(iTween.MoveBy(Text.gameObject, MoveBy, AnimTime));
        StartCoroutine(iTween.ScaleTo(Text.gameObject, ScaleBy, AnimTime));
        // The count finishes at half of AnimTime and holds its final value while the fade goes on;
        // with AnimTime 1 and count 50, it reads 50 from 0.5 seconds on.
        CountUp(0, count, AnimTime / 2, "UpdateMessage");
        Fade(Text.Color, ColorWithAlpha(Text.Color, 0f), AnimTime, "UpdateAlpha");

        yield return new WaitForSeconds(AnimTime);
        Destroy(gameObject);
    }

    private void Fade(Color fromColor, Color toColor, float time, string onUpdate)
    {
        // easeInExpo keeps the alpha close to full for most of the time and drops it sharply near
        // the end.
        var h = new Hashtable() {
            { "from", fromColor },
            { "to", toColor },
            { "time", time },
            { "onupdate", onUpdate },
            { "easetype", iTween.EaseType.easeInExpo }
        };

        StartCoroutine(iTween.ValueTo(gameObject, h));
    }

    private void CountUp(int fromCount, int toCount, float time, string onUpdate)
    {
        var h = new Hashtable() {
            { "from", fromCount },
            { "to", toCount },
            { "time", time },
            { "onupdate", onUpdate },
            { "easetype", iTween.EaseType.linear }
        };

        StartCoroutine(iTween.ValueTo(gameObject, h));
    }

    /// <summary>
    /// Receives the tweened value and truncates it with a cast, so 49.9 shows as 49.
    /// </summary>
    private void UpdateMessage(float count)
    {
        Text.Text = ((int)count).ToString();
    }

    private void UpdateAlpha(Color c)
    {
        Text.SetColor(c);
    }

    public Color ColorWithAlpha(Color c, float alpha)
    {
        return new Color(c.r, c.g, c.b, alpha);
    }
}
