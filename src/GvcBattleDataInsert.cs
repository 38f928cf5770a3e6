/*
 * Forwards battle context JSON to the art and soldier data components on the same object.
 * AllInitilize initializes both components, AllUpdate refreshes both, and each of them stores the
 * context in Context. Start must run first, because it fetches both components.
 */
using UnityEngine;
using Boomlagoon.JSON;
using Gemini;
using Aries.App.Battle;
using Aries.FileManager;
using Aries.Util;

public class GvcBattleDataInsert : MonoBehaviour {
	
    public JSONObject Context;
    private SetArtData art;
    private GvcSetSoldierData soldier;

	void Start () {
		art = GetComponent<SetArtData>();
		soldier = GetComponent<GvcSetSoldierData>();
	}
	
	void Update () {
	
	}
	
	public void ArtUpdate (JSONObject json) {
		art.DataUpdate(json);
	}
	
	public void SolUpdate (JSONObject json) {
		soldier.VanguardUpdate(json);
		soldier.RearguardUpdate(json);
	}
	
	public void AllUpdate (JSONObject ctx) {
		
		Context = ctx;
		
		ArtUpdate(ctx);
		SolUpdate(ctx);
	}
	
	public void AllInitilize(JSONObject ctx) {
		
		Context = ctx;
		
		art.Initialize(Context);
		soldier.Initialize(Context);
	}
}
