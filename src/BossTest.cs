/*
 * On start, takes the BossRoot renderer's material and runs a coroutine that downloads an image
 * over HTTP and sets it as that material's main texture.
 */
using UnityEngine;
using System.Collections;

public class BossTest : MonoBehaviour {
	public GameObject BossRoot;
	private Material mat;

	public WWWClient HTTPClient;

	// Use this for initialization
	void Start () {
		mat = BossRoot.GetComponent<Renderer>().material;
		StartCoroutine (setImage ());
	}

	// Update is called once per frame
	void Update () {
	
	}
	
	IEnumerator setImage(){
		WWW _data = new WWW ("http://image-test.example/img/solo/Douzanmoto.png");
		
		// Suspends the coroutine until the download finishes, so the texture is read only once the
		// data has arrived.
		yield return _data;
		
		Texture tex  = _data.texture;
		
		mat.SetTexture ("_MainTex", tex);
	}
}
