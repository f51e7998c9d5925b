using UnityEngine;
using System.Collections;

public class SplashController : BaseScript
{
	public void Awake()
	{
		// Survives the level load it starts, so StartCo can finish and destroy this object itself.
		DontDestroyOnLoad(gameObject);
	}

	public void Start()
	{
		OpeningBackground.Instance.PlayEgg(false);

		StartCoroutine(StartCo());
	}

	public IEnumerator StartCo()
	{
		yield return null;
		AsyncOperation loader = Application.LoadLevelAsync("Launch");
		yield return loader;

		// Only destroy AFTER we've kicked the next level off so we can't get caught with no scene.
		Destroy(gameObject);
	}
}
