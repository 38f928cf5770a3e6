/*
 * Shows a live battle chat panel built with NGUI. On enable it requests the battle situation and
 * waits until a "data" array arrives. It then drops old rows that no longer line up with the new
 * list and creates rows for the new entries, copying the party or enemy template by side.
 * Thumbnails are downloaded once per image path into ImgTexture, which each BattleLog row polls.
 * New rows appear by sliding the earlier rows down, and Close hides the panel again.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
using Gemini;
using System.Collections.Generic;

public class BattleLogManager : MonoBehaviour {
	
	public GameObject PartyObject;
	public GameObject EnemyObject;
	public GameObject GageEffectObject;
	private List<GameObject> battleLogObjects = new List<GameObject>();
	private List<BattleLog> battleLogs = new List<BattleLog>();

	
	public float FadeTime = 0.5f;
	public float FadeDistance = 100f;

	private float pollingTime;
	private float defaultPosY;
	
	public JsonHolder jsonholder;
	public Main main;
	
	private WWW _data;
	
	private UIPanel panel;
	
	public UIPanel enemyScore;
	public UIPanel ownScore;

	/// <summary>
	/// Shared thumbnail cache keyed by the raw img path; a null value means the download is still
	/// running.
	/// </summary>
	[System.NonSerialized] public Dictionary<string, Texture2D> ImgTexture = new Dictionary<string, Texture2D>();
	
	private IEnumerator receiveCheck(){
		JSONArray delta;
		while(true){
			if(jsonholder.Situation.ContainsKey("data")){
				delta = jsonholder.Situation.GetArray("data");
				break;
			}
            yield return null;
		}

        //新規のログとマッチしないログを破棄
		while(battleLogs.Count > 0 && delta[delta.Length-1].Obj.GetString("act_time") != battleLogs[0].Date){
			Destroy(battleLogObjects[0]);
			battleLogObjects.RemoveAt(0);
			battleLogs.RemoveAt(0);
		}

		// Entries 0 to makeNum-1 of data have no row yet. They are created from makeNum-1 down to
		// 0, so data[0] becomes the last row. For example, 5 entries with 3 kept rows create rows
		// for data[1] and then data[0].
		int makeNum = delta.Length - battleLogObjects.Count;
		for(int i = makeNum -1; i>= 0; i--){
			if(delta[i].Obj.GetString("side") == "lhs"){
				battleLogObjects.Add((GameObject)Instantiate(PartyObject));
				battleLogObjects[battleLogObjects.Count -1].transform.parent = PartyObject.transform.parent;
				battleLogObjects[battleLogObjects.Count -1].transform.localPosition = PartyObject.transform.localPosition;
				battleLogObjects[battleLogObjects.Count -1].transform.localScale = PartyObject.transform.localScale;
			}else{
				battleLogObjects.Add((GameObject)Instantiate(EnemyObject));
				battleLogObjects[battleLogObjects.Count -1].transform.parent = EnemyObject.transform.parent;
				battleLogObjects[battleLogObjects.Count -1].transform.localPosition = EnemyObject.transform.localPosition;
				battleLogObjects[battleLogObjects.Count -1].transform.localScale = EnemyObject.transform.localScale;
			}

			// loadTexture adds its key at once, so a path repeated within one batch is fetched
			// only once.
			if(!ImgTexture.ContainsKey(delta[i].Obj.GetString("img"))){
				StartCoroutine(loadTexture(delta[i].Obj.GetString("img")));
			}
			
			battleLogs.Add(battleLogObjects[battleLogObjects.Count-1].GetComponent<BattleLog>());
			
			string textreadable = delta[i].Obj.GetString("readable_text").Replace("<br>","\n");
			textreadable = textreadable.Replace(@"\n", "\n");
			int size = battleLogs[battleLogs.Count - 1].Init(this,delta[i].Obj.GetString("uid"), delta[i].Obj.GetString("name"), textreadable, delta[i].Obj.GetString("act_time"),delta[i].Obj.GetString("img"));
			
			StartCoroutine(InsertTalk(size, battleLogObjects.Count -1));
		}
		// Clearing the situation means this batch is not read again.
		jsonholder.Situation.Clear();
	}

	private IEnumerator loadTexture(string url) {
		ImgTexture.Add(url, null);
		string thisurl = "http://" + jsonholder.Host + url.Replace(@"\", string.Empty);
		WWW _data = new WWW(thisurl);		
		yield return _data;

		if(_data.error == null) {
			ImgTexture[url] = _data.texture;
		} else {
			Debug.Log(_data.error);
		}
	}
	
	/// <summary>
	/// Moves every row before insertNum down by space at 480 units per second: 125 units at 60 fps
	/// is 8 per frame over about 16 frames. The new row is shown once 80 or fewer units remain, or
	/// straight away when it is the only row.
	/// </summary>
	private IEnumerator InsertTalk(float space, int insertNum){
		while(space > 0 && battleLogObjects.Count > 1){
			float velocity = Time.deltaTime * 480;
			if(space - velocity < 0){
				velocity = space;
			}
			space -= velocity;
			for(int i = 0; i< insertNum;i++){
				battleLogObjects[i].transform.localPosition += Vector3.down * velocity;
			}
			if(space <= 80){
				battleLogObjects[insertNum].SetActive(true);
			}
			yield return null;
		}
		
		battleLogObjects[insertNum].SetActive(true);

	}

	private void Awake(){
		panel = GetComponent<UIPanel>();
		defaultPosY = transform.localPosition.y;
	}
	
	private void OnEnable () {
		jsonholder.GetSituation(null);
		StartCoroutine(receiveCheck());
		
		StartCoroutine(fadeIn());
		
		// The score panels use render queue 3000 while the log is open; fadeOut sets them back to
		// 4100.
		enemyScore.startingRenderQueue = 3000;
		ownScore.startingRenderQueue = 3000;
	}
	
	private IEnumerator fadeIn(){
		
		
		float nowtime = 0;
		
		while(nowtime > 0){
			
			panel.alpha =  (FadeTime - nowtime) / FadeTime;
			
			
			float nowdistance = FadeDistance * nowtime / FadeTime;
			
			transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY - nowdistance);
			
			nowtime -= Time.deltaTime;
			
			yield return null;
		}
		
		transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY);
		panel.alpha = 1;
		GageEffectObject.SetActive(false);
	}
	
	public void Close(){
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_POPUP_01"));
        // The gauge effect is shown while closing; the panel ends FadeDistance below its start,
        // transparent and inactive.
        GageEffectObject.SetActive(true);
		StartCoroutine(fadeOut());
	}
	
	private void OnDisable () {
	}
	
	private IEnumerator fadeOut(){
		
		float nowtime = 0;
		
		while(nowtime > 0){
			
			panel.alpha =  nowtime / FadeTime;
			
			
			float nowdistance = FadeDistance * (FadeTime - nowtime) / FadeTime;
			
			transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY - nowdistance);
			
			nowtime -= Time.deltaTime;
			
			yield return null;
		}
		
		enemyScore.startingRenderQueue = 4100;
		ownScore.startingRenderQueue = 4100;
		
		transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY - FadeDistance);
		panel.alpha = 0;
		gameObject.SetActive(false);
	}
	
	private void Update(){
	}
}
