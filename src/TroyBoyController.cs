/*
 * Cycles a screen texture strip of FRAME_COUNT side-by-side frames by stepping its horizontal
 * offset in an endless coroutine.
 */
using UnityEngine;
using System.Collections;

public class TroyBoyController : MonoBehaviour 
{
	//-----------------
	// Constants

	public const int FRAME_COUNT = 4;
	
	
	//------------------
	// Variables

	[SerializeField] private MeshRenderer screenRenderer;

	[SerializeField] private float spinRate = 1f;

	private Material screenMat;
	
	
	//------------------
	// MonoBehaviour Functions
	
	void Awake() 
	{
		screenMat = screenRenderer.material;

		screenMat.mainTextureScale = new Vector2(1f/FRAME_COUNT, 1f);
	}
	
	void Start () 
	{
		StartCoroutine(AnimateAsync());
	}

	public void SetItemTexture(Texture2D texture) {
		screenMat.mainTexture = texture;
	}
	
	
	//-----------------
	// Coroutines
	
	IEnumerator AnimateAsync()
	{
		while (true) {
			// Repeat wraps the offset, so after 0.75 it returns to 0 and the strip loops.
			screenMat.mainTextureOffset = new Vector2(Mathf.Repeat(screenMat.mainTextureOffset.x + 1f/FRAME_COUNT, 1f), 0f);

			// Each frame lasts 1/FRAME_COUNT/spinRate seconds; with spinRate 1 that is 0.25 s,
			// which is one full loop per second.
			yield return new WaitForSeconds(1f/FRAME_COUNT/spinRate);
		}
	}
}
