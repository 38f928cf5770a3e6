using UnityEngine;
using Gemini;

/// <summary>
/// Relays animation events to OmikujiCollect.
/// </summary>
public class OmikujiBox : MonoBehaviour {

    public OmikujiCollect Omicolle;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    public void AppearBallCall()
    {
        // Passes this box as the appearing object.
        Omicolle.AppearBall(this.gameObject);
    }
    public void AppearWhiteFlash()
    {
        Omicolle.EffectWhiteFlash();
    }
}
