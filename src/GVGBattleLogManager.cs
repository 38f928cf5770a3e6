/*
 * Builds the scrolling GVG battle log. Each time the panel is enabled or Reload is pressed, it
 * asks JsonHolder for the situation, and the callback replaces all rows with copies of the player
 * or enemy template chosen by each entry's side. Rows stack downward from y 0, and the content
 * rect grows to their total height so the scroll bar matches the content.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Gemini;

public class GVGBattleLogManager : MonoBehaviour
{
	public RectTransform contentsPrefab;
	public GVGBattleLog playerLogPrefab;
	public GVGBattleLog enemyLogPrefab;
	public Button uiCloseButton;
	public Button uiReloadButton;

	private JsonHolder connector;
	private List<GameObject> logData;
	private RectTransform contentsTransform;
	private float offset;

	private void clearAllLogs ()
	{
		offset = 0.0f;
		if (logData.Count == 0)
			return;
		foreach (var obj in logData) {
			Destroy (obj.gameObject);
		}
		logData.Clear ();
	}

	private void registerLog (GVGBattleLog side, string userId, string name, string time, string text, string icon)
	{
		GameObject newLog = Instantiate (side.gameObject) as GameObject;
		newLog.SetActive (true);
		GVGBattleLog battleLog = newLog.GetComponent<GVGBattleLog> ();
		battleLog.Initialize (userId, name, time, text, icon);

		RectTransform newRectTransform = newLog.GetComponent<RectTransform> ();
		newRectTransform.SetParent (contentsTransform);
		newRectTransform.localPosition = new Vector3 (0.0f, offset, 0.0f);
		newRectTransform.localScale = Vector3.one;

		logData.Add (newLog);
		this.offset = battleLog.ResizeAndCalcNextOffset (this.offset);
		// offset is the negative running height, so its negation is the content height. Rows of
		// 160 and 130 sit at 0 and -160, leaving offset -290 and a height of 290.
		float contentsTransformHeight = this.offset * -1.0f;
		contentsTransform.sizeDelta = new Vector2 (contentsTransform.sizeDelta.x, contentsTransformHeight);
		//vertical scrollbar resize by Contents size.
	}

	private void buildLogs (Boomlagoon.JSON.JSONObject situation)
	{
		// A missing response, or one without data, leaves the rows already shown.
		if (situation == null || situation.ContainsKey ("data") == false)
			return;

		clearAllLogs ();
		Boomlagoon.JSON.JSONArray data = situation.GetArray ("data");
		foreach (var item in data) {
			GVGBattleLog side = (item.Obj.GetString ("side").Equals ("lhs")) ? playerLogPrefab : enemyLogPrefab;
			string userId = item.Obj.GetString ("uid");
			string name = item.Obj.GetString ("name");
			string actTime = item.Obj.GetString ("act_time");
			string readableText = item.Obj.GetString ("readable_text");
			string img = item.Obj.GetString ("img");
			registerLog (side, userId, name, actTime, readableText, img);
		}
	}

	private void loadLogs ()
	{
		connector.GetSituation (buildLogs);
	}

	public void Close ()
	{
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));
		clearAllLogs ();
		gameObject.SetActive (false);
	}

	public void Reload ()
	{
		uiReloadButton.interactable = false;
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));
		loadLogs ();
		// restoreReloadButton re-enables the button 5 seconds later.
		Invoke ("restoreReloadButton", 5.0f);
	}

	private void restoreReloadButton ()
	{
		uiReloadButton.interactable = true;
	}

	private void Awake ()
	{
		// Needs a scene object named JsonDataHolder that carries a JsonHolder.
		connector = GameObject.Find ("JsonDataHolder").GetComponent<JsonHolder> ();
		logData = new List<GameObject> ();
		contentsTransform = contentsPrefab.GetComponent<RectTransform> ();
		offset = 0.0f;

		// The templates are hidden so only their copies show; registerLog activates each copy.
		playerLogPrefab.gameObject.SetActive (false);
		enemyLogPrefab.gameObject.SetActive (false);

		uiCloseButton.onClick.AddListener(Close);
		uiReloadButton.onClick.AddListener(Reload);
	}

	private void OnEnable ()
	{
		loadLogs ();
	}
}
