/*
 * Runs the omikuji popup. Start wires the close, use and solo buttons and finds the card, its
 * image child and the IOmikujiHolder on JsonDataHolder, so every other method relies on Start
 * having run. OmikujiEnable opens the panel and requests the count at once, and Update repeats
 * that request every five seconds while the panel is active. OmikujiImgSet picks an image from
 * result data and plays the card animation, and OmikujiCount refreshes the count, buttons and
 * gauge.
 */
using UnityEngine;
using Gemini;
using Boomlagoon.JSON;
using UnityEngine.UI;
using Aries.FileManager;

/// <summary>
/// おみくじパネルの管理を行うクラス。
/// おみくじモデルが管理されるシーンに置いてアタッチ
/// </summary>
public class OmikujiManager : MonoBehaviour
{
	private const float pollingInterval = 5.0f;								// polling実行間隔
	/// <summary>
	/// Starts full, so the first poll comes five seconds after the panel appears; hiding the panel
	/// does not reset it, so it resumes where it stopped unless OmikujiEnable refills it.
	/// </summary>
	private float pollingTime = OmikujiManager.pollingInterval;	// polling用タイマー

	public GameObject OmikujiPanel;
	public GameObject OmikujiCntText;
	public Button UseOmikujiBtn;
	public GameObject NothingOmikujiBtn;
	public Button ToSoloBtn;
	public Button OmikujiCloseBtn;
	private GameObject omikujiCard;
	private GameObject omikujiImg;

	private IOmikujiHolder Connector;
	private bool hasUsedOmikuji = false;		//おみくじを使用したか否か

	// Use this for initialization
	void Start ()
	{
		// クリック検知の登録
		OmikujiCloseBtn.onClick.AddListener (OmikujiDisable);
		UseOmikujiBtn.onClick.AddListener (omikujiPush);
		ToSoloBtn.onClick.AddListener (toSololink);

		// おみくじ要素を取得

		omikujiCard = GameObject.Find ("Omikuji_Card");
		// GameObject.Find sees only active objects, so Omikuji_Card must be active when Start
		// runs, and omikuji_img must be its direct child.
		omikujiImg = omikujiCard.transform.FindChild ("omikuji_img").gameObject;

		// 専用Connectorを取得＋コンポーネント取得
		Connector = GameObject.Find ("JsonDataHolder").GetComponent<IOmikujiHolder> ();


	}

	void Update ()
	{

		if (OmikujiPanel.activeInHierarchy) {
			// Counts down by frame time; at 60 fps that is about 300 frames before the request
			// repeats and the timer refills.
			this.pollingTime -= Time.deltaTime;
			if (this.pollingTime <= 0.0f && OmikujiPanel.activeSelf) {
				Connector.OmikujicountReceiver ();
				this.pollingTime = OmikujiManager.pollingInterval;
			}
		}

	}

	/// <summary>
	/// おみくじパネルを開く。
	/// </summary>
	public void OmikujiEnable ()
	{
		// Refilling keeps Update from polling right after the immediate request below, and
		// clearing the flag lets the use button send again for this opening.
		this.pollingTime = OmikujiManager.pollingInterval;
		hasUsedOmikuji = false;
		OmikujiPanel.SetActive (true);

		Connector.OmikujicountReceiver ();
	}
	public void ShowOmikujiPanel ()
	{
		// Leaves the timer, flag and count untouched, so a press already made stays blocked.
		OmikujiPanel.SetActive (true);
	}

	/// <summary>
	/// おみくじパネルを閉じる。
	/// </summary>
	public void OmikujiDisable ()
	{
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_POPUP_01"));
		OmikujiPanel.SetActive (false);
	}

	/// <summary>
	/// おみくじ使用ボタン押下時
	/// </summary>
	private void omikujiPush ()
	{
		// Only OmikujiEnable clears this flag, so repeated taps send one request per opening.
		if (this.hasUsedOmikuji) {
			return;
		}
		this.hasUsedOmikuji = true;
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));
		Connector.Omikujireceiver ();
	}

	private void toSololink ()
	{
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));
		// The scene is loaded by the enum member's name, so the scene must carry exactly that
		// name.
		Application.LoadLevel (global::Gemini.GlobalDefine.ESceneNames.Omikuji.ToString ());
	}

	/// <summary>
	/// おみくじを振る
	/// </summary>
	public void PlayOmikuji ()
	{
		Animator anim = omikujiCard.GetComponent<Animator> ();
		anim.Play ("omikuji_bounce");

		// disenable
		OmikujiPanel.SetActive (false);

	}

	/// <summary>
	/// おみくじの画像をセットする 
	/// </summary>
	/// <param name="data">APIから返却されたJSON</param>
	public void OmikujiImgSet (JSONObject data)
	{
		//変な文字列ならエラー画面を出す
		//エラー画面の設定
		if (data.GetString ("err") != string.Empty) {

			// A non-empty err is checked before error; either one hides the panel, passes its text
			// to the connector and skips the image step.
			OmikujiPanel.SetActive (false);
			Connector.OmikujiErrorReceiver (data.GetString ("err"));
			return;
		}
		if (data.GetString ("error") != string.Empty) {

			OmikujiPanel.SetActive (false);
			Connector.OmikujiErrorReceiver (data.GetString ("error"));
			return;
		}

		string message = data.GetString ("message");
		
		Debug.Log (data);
		string newImageName = string.Empty;

        switch (message)
        {
            // Each of the five messages maps to an image name from 01 to 05, for example 中吉 to 03;
            // only 大吉 uses the second sound.
            case "末吉":
			newImageName = "01";
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_OMIKUJI_01"));
			break;

            case "小吉":
			newImageName = "02";
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_OMIKUJI_01"));
			break;

            case "中吉":
			newImageName = "03";
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_OMIKUJI_01"));
			break;

            case "吉":
			newImageName = "04";
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_OMIKUJI_01"));
			break;

            case "大吉":
			newImageName = "05";
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_OMIKUJI_02"));
			break;

            // An unknown message plays no sound, yet the empty name still reaches the connector
            // and the card still animates.
            default:
			newImageName = string.Empty;
			break;
		}

		Connector.OmikujiImgReceiver (newImageName, this.omikujiImg);

		//おみくじを振る
		PlayOmikuji ();

	}

	/// <summary>
	///  残りおみくじの表示を更新
	/// </summary>
	public void OmikujiCount (string count, string gvg_sp, string gvg_sp_max)
	{
		// If this text is missing nothing changes; if only ToSoloLabel is missing, the count
		// changes but the buttons and gauge keep their state.
		if (GameObject.Find ("OmikujiText_5") == null) {
			return;
		}

		Text countText = GameObject.Find ("OmikujiText_5").GetComponent<Text> ();
		countText.text = count + "個";

		if (UseOmikujiBtn.transform.FindChild ("ToSoloLabel") == null) {
			return;
		}


		// Both tests compare strings: only the exact text 0 means none left, and 10 equals 10 but
		// not 10.0. At max the button stays visible but disabled and grey.
		if (count == "0") {
            UseOmikujiBtn.gameObject.SetActive(false);
            NothingOmikujiBtn.SetActive (true);
		} else if (gvg_sp == gvg_sp_max) {
			UseOmikujiBtn.gameObject.SetActive (true);
			UseOmikujiBtn.interactable = false;
			UseOmikujiBtn.transform.FindChild ("ToSoloLabel").GetComponent<Text> ().color = Color.gray;
			NothingOmikujiBtn.SetActive (false);
		} else {
			UseOmikujiBtn.gameObject.SetActive (true);
			UseOmikujiBtn.interactable = true;
			UseOmikujiBtn.transform.FindChild ("ToSoloLabel").GetComponent<Text> ().color = Color.white;
			NothingOmikujiBtn.SetActive (false);
		}

		this.spDisplay (gvg_sp, gvg_sp_max);
	}

	/// <summary>
	/// ソロボタンの押下可否を変更
	/// </summary>
	public void SetInteractable_ToSoloBtn (bool isInteractable)
	{
		if (ToSoloBtn != null) {
			ToSoloBtn.interactable = isInteractable;
		}
	}

	/// <summary>
	/// 個数をセット
	/// </summary>
	public void setOmikujiCntText (string count)
	{
		int queue;

		// The original string is shown only when it parses as an int; other input leaves the old
		// text.
		bool retResult = int.TryParse (count, out queue);

		if (retResult) {

			Text text =	OmikujiCntText.GetComponent<Text> ();
			text.text = count + "個";
		}
	}

	private void spDisplay (string gvg_sp, string sp_max)
	{
		Text nowSpText = OmikujiPanel.transform.
			FindChild ("SpGauge").transform.
			FindChild ("SpNumWrapper").FindChild ("NowSp").GetComponent<Text> ();
		Text maxSpText = OmikujiPanel.transform.
			FindChild ("SpGauge").transform.
			FindChild ("SpNumWrapper").FindChild ("MaxSp").GetComponent<Text> ();
		Image omikujiGauge = OmikujiPanel.transform.FindChild ("SpGauge").
			FindChild ("OmikujiSpGauge").GetComponent<Image> ();

		int gvg_i;
		// TryParse yields 0 on failure, so an unparsable current value draws an empty gauge; 30
		// and 120 give a fill of 0.25, while the labels show the raw strings.
		int.TryParse (gvg_sp, out gvg_i);

		int max_i;
		int.TryParse (sp_max, out max_i);

		nowSpText.text = gvg_sp;
		maxSpText.text = sp_max;

		omikujiGauge.fillAmount = ((float)gvg_i / (float)max_i);
	}
}
