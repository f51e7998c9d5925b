using UnityEngine;

/// <summary>
/// Singleton that survives scene loads. Awake always overwrites s_instance, so the most recently
/// awoken copy is the one Instance returns.
/// </summary>
public class OpeningBackground : MonoBehaviour
{
    #region Fields
    //unity variables
    public Sprite Background;
    public PackedSprite Egg;

    //private static
    private static OpeningBackground s_instance;
    #endregion

    #region Getter/setter
    // This defines a static instance property that attempts to find the manager object in the scene and
    // returns it to the caller.
    public static OpeningBackground Instance
    {
        get
        {
            if (s_instance == null)
            {
                //  FindObjectOfType(...) returns the first OpeningBackground object in the scene.
                s_instance = FindObjectOfType(typeof(OpeningBackground)) as OpeningBackground;

                // If it is still null, create a new instance
                if (s_instance == null)
                {
                    // With none in the scene, the instance is created from the Resources prefab
                    // "Prefabs/Background". That prefab must carry an OpeningBackground component.
                    // Its Awake also sets s_instance.
                    GameObject obj = Resources.Load("Prefabs/Background", typeof(GameObject)) as GameObject;
                    GameObject gameObject = Instantiate(obj) as GameObject;
                    s_instance = gameObject.GetComponent<OpeningBackground>();
                }
            }
            return s_instance;
        }
    }
    #endregion

    public static void ConditionallyInstantiate()
    {
        // Reading Instance is enough to find or create the background; the value itself is not
        // needed.
        var inst = OpeningBackground.Instance;
    }

    public static void Dispose()
    {
        if (s_instance != null)
        {
            s_instance.DisposeInstance();
            // Cleared so that the next Instance read searches the scene or loads the prefab again.
            s_instance = null;
        }
    }

    // Awake is called when the script instance is being loaded.
    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
        s_instance = this;        
    }

    // Use this for initialization
    public void Start ()
    {
    }

    public void PlayEgg(bool play)
    {
        // Playing always reactivates the egg and restarts animation 0. Stopping is skipped when
        // the egg is already hidden.
        if (play)
        {
            Egg.gameObject.SetActive(true);
            Egg.PlayAnim(0);
        }
        else if (Egg.gameObject.activeInHierarchy)
        {
            Egg.StopAnim();
            Egg.gameObject.SetActive(false);
        }
    }

    public void DisposeInstance()
    {
        Destroy(this.gameObject);
    }
}
