/*
 * Passes one battle context JSON to the siege, art and soldier data components. AllInitilize calls
 * their Initialize methods; AllUpdate stores the context first and then calls their update
 * methods.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class BattleDataInsert : MonoBehaviour {
    public JSONObject Context;

    private SetSiegeData siege;

    private SetArtData art;

    private SetSolderData soldier;

	void Start () {
        // Siege data is on the "Castle_mode" scene object, and art and soldier data are on this
        // object. Any call made before Start finds these fields null.
        siege = GameObject.Find("Castle_mode").GetComponent<SetSiegeData>();
        art = GetComponent<SetArtData>();
        soldier = GetComponent<SetSolderData>();
	}

	void Update () {
	}

    /// <summary>
    /// Uses the stored Context, so it sees whatever AllUpdate, AllInitilize or a direct assignment
    /// last put there.
    /// </summary>
    public void SiegeDataUpdate(){
        siege.DataUpdate(Context);
    }

    public void ArtUpdate(JSONObject json){
        art.DataUpdate(json);
    }

    public void SolUpdate(JSONObject json){
        soldier.VanguardUpdate(json);
    }

    public void AllUpdate(JSONObject ctx){
        Context = ctx;
        SiegeDataUpdate();
        ArtUpdate(ctx);
        SolUpdate(ctx);
    }

    public void AllInitilize(JSONObject ctx){
        Context = ctx;
        siege.Initialize(Context);
        art.Initialize(Context);
        soldier.Initialize(Context);
    }
}
