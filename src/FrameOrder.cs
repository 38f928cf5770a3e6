/*
 * Each frame, once Sol is assigned, sets the renderer's sprite to the Sol entry at OrderNo,
 * truncated to an integer.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Gemini;


public class FrameOrder : MonoBehaviour {
    public float OrderNo;
    public string SpriteName = string.Empty;
    public SpriteRenderer SP_R;
    Sprite[] sol;
    JsonHolder connector;
    JSONArray rect;
    List<SoldierRect> solRect;
    private Main mainClass;
    private bool canCache;

    public Sprite[] Sol {
        get { return sol; }
        set { sol = value; }
    }

    // Use this for initialization
    void Start() {
    }
	
	// Update is called once per frame
	void Update () {
        if (sol == null) { return; }
        // The cast truncates, e.g. OrderNo 2.7 selects Sol[2].
        this.SP_R.sprite = this.sol[(int)this.OrderNo];
    }
}
