/*
 * Drives a chat panel that fades in on enable and asks jsonholder for messages. The receiveCheck
 * coroutine then waits until jsonholder.message holds a data array and syncs the shown bubbles
 * with it. chatObjects and chats are parallel lists, oldest first, and each bubble is cloned from
 * the self or other template by comparing uid with main.PlayerID. Posting runs SendText and waits
 * on jsonholder's sending and recieving flags before clearing the input and syncing again, while
 * Close fades the panel out and deactivates it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Gemini;

public class PVChatManager : MonoBehaviour {

	public GameObject SelfTalkObject;
	public GameObject OtherTalkObject;
	public GameObject GageEffectObject;
	private List<GameObject> chatObjects =  new List<GameObject>();
	private List<PVChat> chats =  new List<PVChat>();

	public float FadeTime = 0.5f;
	public float FadeDistance = 100;
	private float pollingTime;

	private float defaultPosY;

	public PVJsonHolder jsonholder;
	public PVMain main;

	[System.NonSerialized] public Dictionary<string, Texture2D> ImgTexture = new Dictionary<string, Texture2D>();

	WWW _data;

	UIPanel panel;


	void Awake(){
		panel = GetComponent<UIPanel>();
		defaultPosY = transform.localPosition.y;
	}
	bool receiving;

	public UIPanel enemyScore;
	public UIPanel ownScore;
	void OnEnable(){
		pollingTime = 5;
		StartCoroutine (fadeIn ());
		jsonholder.RecieveText ();
		StartCoroutine( receiveCheck(600, true) );
		// The score panels use queue 3000 while the chat is open, and fadeOut sets them back to
		// 4100.
		enemyScore.startingRenderQueue = 3000;
		ownScore.startingRenderQueue = 3000;
	}

	public void SendText(UILabel TextLabel, UIInput TextInput){
		// Skips empty text and the prompt text, and cuts longer text to its first 50 characters.
		if (TextLabel.text.Length > 0 && TextLabel.text != "50文字以内で投稿してください") {
			if (TextLabel.text.Length > 50) {
				TextLabel.text = TextLabel.text.Remove (50);
			}
			jsonholder.SendText (TextLabel.text);
			StartCoroutine (sendTextReceiveCheck(TextLabel, TextInput));
		}
	}

	IEnumerator sendTextReceiveCheck(UILabel TextLabel, UIInput TextInput){
		while (jsonholder.sending)yield return null;
		jsonholder.RecieveText ();
		while (jsonholder.recieving)yield return null;
		TextLabel.text = "";
		TextInput.value = "";
		StartCoroutine (receiveCheck(600, true));
	}

	IEnumerator receiveCheck(float insertvelocity, bool tweenOn){
		receiving = true;
		JSONArray _delta = new JSONArray ();

		while (true) {
			if (jsonholder.message.ContainsKey ("data")) {
				_delta = jsonholder.message.GetArray ("data");
				break;
			}
			yield return null;
		}

		// The data array runs newest first. Oldest bubbles are dropped until the oldest one left
		// matches the array's last date: with A,B,C shown and data E,D,C,B, A is dropped and B,C
		// kept, so makeNum is 4-2=2 and D then E are appended. If no date matches, every bubble
		// goes and all are rebuilt.
		while (chats.Count > 0 && _delta.Length > 0 && _delta [_delta.Length - 1].Obj.GetString ("insert_date") != chats [0].Date){
			Destroy(chatObjects[0]);
			chatObjects.RemoveAt(0);
			chats.RemoveAt(0);
		}

		int makeNum = _delta.Length - chatObjects.Count;

		for (int i = makeNum - 1; i >= 0; i--) {
			// uid must be an integer string, or int.Parse throws and the sync stops before the
			// message is cleared.
			if (int.Parse (_delta [i].Obj.GetString ("uid")) == main.PlayerID) {
				chatObjects.Add (Instantiate (SelfTalkObject) as GameObject);
				chatObjects [chatObjects.Count - 1].transform.parent = SelfTalkObject.transform.parent;
				chatObjects [chatObjects.Count - 1].transform.localPosition = SelfTalkObject.transform.localPosition;
				chatObjects [chatObjects.Count - 1].transform.localScale = SelfTalkObject.transform.localScale;
			} else {
				chatObjects.Add (Instantiate (OtherTalkObject) as GameObject);
				chatObjects [chatObjects.Count - 1].transform.parent = OtherTalkObject.transform.parent;
				chatObjects [chatObjects.Count - 1].transform.localPosition = OtherTalkObject.transform.localPosition;
				chatObjects [chatObjects.Count - 1].transform.localScale = OtherTalkObject.transform.localScale;
			}
			if(!ImgTexture.ContainsKey(_delta[i].Obj.GetString("img")))StartCoroutine(loadTexture(_delta[i].Obj.GetString("img")));
			chats.Add (chatObjects [chatObjects.Count - 1].GetComponent<PVChat> ());
			chats [chats.Count - 1].Init (this, _delta [i].Obj.GetString ("uid"), _delta [i].Obj.GetString ("name"), _delta [i].Obj.GetString ("message"), _delta [i].Obj.GetString ("insert_date"), _delta [i].Obj.GetString ("img"), tweenOn);

			StartCoroutine (InsertTalk(180, chatObjects.Count - 1, insertvelocity));
		}
		jsonholder.message.Clear ();
		receiving = false;
	}

	IEnumerator loadTexture(string url){
		// Adding the null entry first makes receiveCheck skip this path on later calls, so it is
		// downloaded once; a failed load leaves it null and is not retried.
		ImgTexture.Add (url, null);
		string thisurl = "http://" + jsonholder.Host + url.Replace("\\", "");
		WWW _data = new WWW(thisurl);
		yield return _data;

		if (_data.error == null){
			ImgTexture[url] = _data.texture;
		} else {
			Debug.Log(_data.error);
		}
	}

	/// <summary>
	/// Slides every bubble indexed below insertNum down by space at insertvelocity units per
	/// second, clamping the last step so the total is exact: 180 at 600 and 60 frames per second
	/// moves 10 units a frame for 18 frames. The new bubble is shown after the slide, or at once
	/// when it is the only one.
	/// </summary>
	IEnumerator InsertTalk(float space, int insertNum, float insertvelocity){
		while (space > 0 && chatObjects.Count > 1) {
			float velocity = Time.deltaTime * insertvelocity;
			if (space - velocity < 0){
				velocity = space;
			}
			space -= velocity;

			for (int i = 0; i < insertNum; i++){
				chatObjects[i].transform.localPosition += Vector3.down * velocity;
			}
			yield return null;
		}

		chatObjects [insertNum].SetActive (true);
	}

	IEnumerator fadeIn(){
		float nowtime = 0;
		while (nowtime > 0) {
			panel.alpha = (FadeTime - nowtime) / FadeTime;
			float nowdistance = FadeDistance * nowtime / FadeTime;
			transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY - nowdistance);
			nowtime -= Time.deltaTime;
			yield return null;
		}
		// Ends at the default height, fully opaque, with GageEffectObject hidden.
		transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * defaultPosY;
		panel.alpha = 1;
		GageEffectObject.SetActive (false);
	}

	public void Close(){
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_POPUP_01"));
		GageEffectObject.SetActive (true);
		StartCoroutine (fadeOut ());
	}

	IEnumerator fadeOut(){
		float nowtime = 0;
		while (nowtime > 0) {
			panel.alpha = nowtime / FadeTime;
			float nowdistance = FadeDistance * (FadeTime - nowtime) / FadeTime;
			transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY - nowdistance);
			nowtime -= Time.deltaTime;
			yield return null;
		}
		enemyScore.startingRenderQueue = 4100;
		ownScore.startingRenderQueue = 4100;
		// Leaves the panel FadeDistance below its default height and transparent; deactivating the
		// GameObject also stops its running coroutines.
		transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY - FadeDistance);
		panel.alpha = 0;
		gameObject.SetActive (false);
	}
	void OnDisable(){
	}

	void Update(){
	}
}
