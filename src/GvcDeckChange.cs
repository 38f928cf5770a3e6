/*
 * Runs the deck change popup. OpenDeckChange receives a JSON payload with the current deck id, a
 * deck_data_list and a deck_change flag, then shows one button per deck and the SP gauge. Picking
 * a deck switches to a confirm view that names the current and chosen decks and stores the chosen
 * id in nextDeckID. The change button then hands that id to GvcJsonHolder and closes the popup. On
 * the first open the buttons assigned in the inspector are destroyed and new ones are generated
 * from a prefab; later opens reuse and relabel them. Start must run before any open, since it
 * looks up the holder, UI root and GvcMain objects the other methods use.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Aries.FileManager;
using Boomlagoon.JSON;
using Gemini;

public class GvcDeckChange : MonoBehaviour
{
	/// <summary>
	/// Path under the persistent data folder of the JSON that overrides the two popup texts;
	/// separators are converted for the platform before the lookup.
	/// </summary>
	private const string TEXT_JSON = "/unity_files/json/gvc_textdata.json";
    public GameObject DeckChangeWrapper;
    /// <summary>
    /// Deck buttons in display order; entry i shows deck i of deck_data_list, and its GameObject
    /// name holds that deck's id, which deckChangeConfirm parses back.
    /// </summary>
    public List<GameObject> BtnList;
	
    public GameObject SelectMenuWrapper;
    public GameObject ConfirmWrapper;
	
    /// <summary>
    /// Payload from the last OpenDeckChange; every listing and confirm step reads it, so nothing
    /// here works before the popup has been opened once.
    /// </summary>
    JSONObject deckData;

    public GameObject BeforeName;
    public GameObject AfterName;
	
	public GameObject ChangeBtn;
    public GameObject CloseBtn;
    public GameObject ReloadBtn;
	
    public GameObject TextInBattle;
    public GameObject TextPreBattle;
    public GameObject SPLabel;
    public GameObject SPMAXLabel;
    public GameObject SPGauge;
	
    /// <summary>
    /// Id of the deck picked on the confirm view, kept as text; deckChangePerform sends it
    /// unchanged, and it keeps its last value across opens.
    /// </summary>
    string nextDeckID = "";
	
	GvcJsonHolder connector;
	GvcUIBtnObjects uiManager;
	GvcMain mainClass;

    /// <summary>
    /// Cached on the first initDeckIndex; while it is null, the next open counts as the first and
    /// replaces the inspector buttons.
    /// </summary>
    GameObject scrollView;

    public Text DeckChangeMainText;
    public Text DeckChangeFrameText;
	
	// Use this for initialization
	void Start () {
        // Wires the inspector-assigned buttons; generated buttons are wired as they are created.
        for (int i = 0; i < BtnList.Count; i++) {
            delegateDeckBtn(BtnList[i]);
        }

        // オブジェクトにボタンとメソッドの処理を簡潔に紐づける
		ChangeBtn.GetComponent<Button>().onClick.AddListener(deckChangePerform);
        CloseBtn.GetComponent<Button>().onClick.AddListener(CloseDeckChange);
        ReloadBtn.GetComponent<Button>().onClick.AddListener(deckDataReload);
		
        // Looked up by scene object name, so these objects must exist when the popup starts.
        connector = GameObject.Find("JsonDataHolder").GetComponent<GvcJsonHolder>();
        uiManager = GameObject.Find("UI_root_Canvas").GetComponent<GvcUIBtnObjects>();
        mainClass = GameObject.Find("GameManager").GetComponent<GvcMain>();

		// テキストリソースの読み込み
		string path = FileManager.GetPersistentDataPath(StringUtil.CorrectDirectorySeparator(TEXT_JSON));
		// Without the file, both texts keep the values set in the scene; each text block is also
		// applied only if present.
		if(FileManager.IsFileExists(path)) {
			System.IO.StreamReader sr = new System.IO.StreamReader(path);
			string json = sr.ReadToEnd();
			sr.Close();

			JSONObject root = JSONObject.Parse(json);

			JSONObject deckChangeMainText = root.GetObject("deck_change_main_text");
			if(deckChangeMainText != null) {
                settingTextByJson(DeckChangeMainText, deckChangeMainText);
			}
			JSONObject deckChangeFrameText = root.GetObject("deck_change_frame_text");
			if(deckChangeFrameText != null) {
                settingTextByJson(DeckChangeFrameText, deckChangeFrameText);
			}
		}
	}

    //delegateのためのメソッド
    private void delegateDeckBtn(GameObject btn)
    {
        btn.GetComponent<Button>().onClick.AddListener(() =>
        {
            deckChangeConfirm(btn);
        });
    }

    /// <summary>
    /// Applies font_size, line_spacing, text and position x and y from one block, turning each
    /// &lt;br&gt; in the text into a platform newline; every one of these keys is read, so a block
    /// must carry them all.
    /// </summary>
    private void settingTextByJson(Text text, JSONObject json) {
		text.fontSize = (int)json.GetNumber("font_size");
		text.lineSpacing = (float)json.GetNumber("line_spacing");
		string t = json.GetString("text");
Debug.Log("TEXTDATA : " + t);
		text.text = t.Replace("<br>", System.Environment.NewLine);
		float x = (float)json.GetObject("position").GetNumber("x");
		float y = (float)json.GetObject("position").GetNumber("y");
		text.rectTransform.localPosition = new Vector3(x, y);
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Stores the payload and always rebuilds the list, so reopening with fresh data relabels the
	/// buttons.
	/// </summary>
	public void OpenDeckChange(JSONObject data)
	{
		deckData = data;
		DeckChangeWrapper.SetActive(true);

        changeMode("index");
	}
	
    /// <summary>
    /// Resetting to the default mode leaves the select menu visible and confirm hidden for the next
    /// open, without rebuilding the list.
    /// </summary>
    public void CloseDeckChange(bool playSe)
    {
        if (playSe) {
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
        }
        DeckChangeWrapper.SetActive(false);
        
        changeMode("");
    }

    /// <summary>
    /// Parameterless form so it can be added as a button listener; it plays the tap sound.
    /// </summary>
    public void CloseDeckChange()
    {
    	CloseDeckChange(true);
    }

    /// <summary>
    /// Only index rebuilds the list and confirm swaps the two views; any other string, such as the
    /// empty one from closing, shows the select menu.
    /// </summary>
    private void changeMode(string mode)
    {
        switch (mode) {
            case "index":
                initDeckIndex();
                SelectMenuWrapper.SetActive(true);
                ConfirmWrapper.SetActive(false);
                break;
            case "confirm":
                SelectMenuWrapper.SetActive(false);
                ConfirmWrapper.SetActive(true);
                break;
            default:
                SelectMenuWrapper.SetActive(true);
                ConfirmWrapper.SetActive(false);
                break;
        }
    }

    private void initDeckIndex()
    {
        try {
            // First open only: the inspector buttons are destroyed and the list emptied, so
            // initDeckIndexWithGeneratingButtons builds fresh ones under the scroll view's
            // Content.
            if (scrollView == null) {
                scrollView = SelectMenuWrapper.transform.Find("ScrollView").gameObject;
                scrollView.SetActive(true);
                foreach (GameObject gameObj in BtnList) {
                    GameObject.DestroyImmediate(gameObj);
                }
                BtnList.Clear();
            }
            initDeckIndexWithGeneratingButtons();
        } catch (System.Exception) {
            double currentDeckDataID = deckData.GetNumber("current_deck_data_id");
            JSONArray deckDataList = deckData.GetArray("deck_data_list");
            spSet();
            for (int i = 0; i < deckDataList.Length; i++) {
                BtnList[i].transform.FindChild("NowUsing").GetComponent<Image>().color = new Color(1, 1, 1, 0);
                BtnList[i].transform.FindChild("DeckName").GetComponent<Text>().text = deckDataList[i].Obj.GetString("deck_name");
                BtnList[i].name = deckDataList[i].Obj.GetNumber("deck_data_id").ToString();
                BtnList[i].SetActive(true);
                if (deckData.GetNumber("deck_change") > 0) {
                    BtnList[i].GetComponent<Button>().interactable = false;
                } else if (deckData.GetNumber("deck_change") <= 0) {
                    BtnList[i].GetComponent<Button>().interactable = true;
                }
                if (deckDataList[i].Obj.GetNumber("deck_data_id") == currentDeckDataID) {
                    BtnList[i].transform.FindChild("NowUsing").GetComponent<Image>().color = new Color(1, 1, 1, 1);
                    BtnList[i].GetComponent<Button>().interactable = false;
                }
            }
        }
    }
    private void initDeckIndexWithGeneratingButtons()
    {
        double currentDeckDataID = deckData.GetNumber("current_deck_data_id");
        JSONArray deckDataList = deckData.GetArray("deck_data_list");
        spSet();
        // Buttons are only generated while the list is empty; later opens reuse them.
        if (BtnList.Count == 0) {
            // One ButtonPair prefab per row; for example 5 decks gives Ceiling(5 / 2.0) = 3 rows.
            int maxRow = (int)System.Math.Ceiling(deckDataList.Length / (double)2);
            Object buttonPairPrefab = Resources.Load("DeckChange/ButtonPair");
            for (int i = 0; i < maxRow; i++) {
                GameObject group = GameObject.Instantiate(buttonPairPrefab) as GameObject;
                group.transform.SetParent(scrollView.transform.FindChild("Content"));
                // Resets the scale after reparenting under Content so each row keeps unit size.
                group.transform.localScale = Vector3.one;
                // Each child is looked up as SelectBtn0, SelectBtn1 and so on, so the prefab's
                // children must carry those names.
                for (int j = 0; j < group.transform.childCount; j++) {
                    GameObject btn = group.transform.Find("SelectBtn" + j).gameObject;
                    delegateDeckBtn(btn);
                    BtnList.Add(btn);
                }
            }
        }
        // Buttons past the deck count are hidden so no stale deck can be picked.
        for (int i = deckDataList.Length; i < BtnList.Count; i++) {
            BtnList[i].SetActive(false);
        }
        for (int i = 0; i < deckDataList.Length; i++) {
            BtnList[i].transform.FindChild("NowUsing").GetComponent<Image>().color = new Color(1, 1, 1, 0);
            BtnList[i].transform.FindChild("DeckName").GetComponent<Text>().text = deckDataList[i].Obj.GetString("deck_name");
            BtnList[i].name = deckDataList[i].Obj.GetNumber("deck_data_id").ToString();
            BtnList[i].SetActive(true);
            // A positive deck_change disables every deck button; zero or less enables them.
            if (deckData.GetNumber("deck_change") > 0) {
                BtnList[i].GetComponent<Button>().interactable = false;
            } else if (deckData.GetNumber("deck_change") <= 0) {
                BtnList[i].GetComponent<Button>().interactable = true;
            }
            // The current deck shows its NowUsing marker at full alpha and stays disabled whatever
            // deck_change says; the other decks had their marker cleared to alpha 0 above.
            if (deckDataList[i].Obj.GetNumber("deck_data_id") == currentDeckDataID) {
                BtnList[i].transform.FindChild("NowUsing").GetComponent<Image>().color = new Color(1, 1, 1, 1);
                BtnList[i].GetComponent<Button>().interactable = false;
            }
        }
    }

    private void spSet()
    {
        // Fills the SP labels and scales the gauge along x by Sp / SpMax clamped to 0..1; for
        // example Sp 30 of SpMax 120 gives an x scale of 0.25.
        int spValue = mainClass.Sp;
        int spMax = mainClass.SpMax;
        float spRate = Mathf.Clamp01 (spValue / (float)spMax);
        SPLabel.GetComponent<Text> ().text = spValue.ToString ();
        SPMAXLabel.GetComponent<Text> ().text = spMax.ToString ();
        RectTransform r = SPGauge.GetComponent<RectTransform> ();
        var scale = r.localScale;
        r.localScale = new Vector3 (spRate, scale.y, scale.z);
    }

    private void deckChangeConfirm(GameObject btn)
    {
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
        string BeforeDeckName = "";
        string AfterDeckName = "";
        double currentDeckDataID = deckData.GetNumber ("current_deck_data_id");
        JSONArray deckDataList = deckData.GetArray ("deck_data_list");
        Debug.Log (btn.name);

        // The view switches before the names are looked up; if no deck matches, the name fields
        // show empty text.
        changeMode("confirm");
        for (int i = 0; i < deckDataList.Length; i++) {
            if (deckDataList [i].Obj.GetNumber ("deck_data_id") == currentDeckDataID) {
                BeforeDeckName = deckDataList [i].Obj.GetString ("deck_name");
            }
            // The button name is the deck id written during listing, so parsing it back matches
            // the same deck entry.
            if (deckDataList [i].Obj.GetNumber ("deck_data_id") == double.Parse (btn.name)) {
                AfterDeckName = deckDataList [i].Obj.GetString ("deck_name");
                nextDeckID = deckDataList [i].Obj.GetNumber ("deck_data_id").ToString ();
            }
        }

        // Which note appears depends on whether GvcUIBtnObjects reports battle time.
        if (uiManager.IsBattleTime) {
            TextInBattle.SetActive (true);
            TextPreBattle.SetActive (false);
        } else {
            TextInBattle.SetActive (false);
            TextPreBattle.SetActive (true);
        }

        BeforeName.GetComponent<Text> ().text = BeforeDeckName;
        AfterName.GetComponent<Text> ().text = AfterDeckName;
    }

    private void deckChangePerform()
    {
    	SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
        // Hands the chosen id to the holder, then closes the popup.
        connector.DeckChangeReceiver(nextDeckID);
        this.CloseDeckChange();
    }

    private void deckDataReload()
    {
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
        // Asks the holder to refetch deck data; this method neither reopens the popup nor rebuilds
        // the list itself.
        connector.DeckChangePopupReceiver();
    }
}
