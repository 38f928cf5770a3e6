/*
 * Shows a deck-selection panel driven by a JSON object, marks the deck in use and sends the chosen
 * deck id to the JSON holder. OpenDeckChange stores the data and enters index mode, which builds
 * the button pool once, fills it and redraws the SP gauge. A deck button click enters confirm
 * mode, shows the current and chosen deck names and remembers the chosen id. The change button
 * passes that id to the connector and closes the panel. Start must run before the panel opens,
 * since it finds the connector, UI manager and main class that later steps read.
 */
using UnityEngine;
using System.Collections.Generic;
using Gemini;
using UnityEngine.Events;
using Boomlagoon.JSON;

public class DeckChange : MonoBehaviour {
    public GameObject DeckChangeWrapper;
    public List<GameObject> BtnList;
    public GameObject SelectMenuWrapper;
    public GameObject ConfirmWrapper;
    /// <summary>
    /// Last JSON passed to OpenDeckChange; read for current_deck_data_id, deck_data_list and
    /// deck_change, and reused unchanged by reload.
    /// </summary>
    private JSONObject deckData;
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
    /// Set in deckChangeConfirm from the matched deck entry and read by deckChangePerform.
    /// </summary>
    private string nextDeckID;
    private JsonHolder connector;
    private UIBtnObjects uiManager;
    private Main mainClass;

    [SerializeField]
    private GameObject ScrollView;
    // Use this for initialization
    void Start() {
        this.ChangeBtn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.deckChangePerform);
        this.CloseBtn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.CloseDeckChange);
        this.ReloadBtn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(this.deckDataReload);
        // Scene objects are found by name, so these three objects must exist when Start runs.
        this.connector = GameObject.Find("JsonDataHolder").GetComponent<JsonHolder>();
        this.uiManager = GameObject.Find("UI_root_Canvas").GetComponent<UIBtnObjects>();
        this.mainClass = GameObject.Find("GameManager").GetComponent<Main>();
    }
    //各ボタンへのデリゲート設定のみ先にやりたい
    void delegateDeckBtn(GameObject btn) {
        // The listener captures the button itself; its name is rewritten to a deck id on each
        // index pass, so a click reads the id current at click time.
        btn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate () {
            this.deckChangeConfirm(btn);
        });
    }
	// Update is called once per frame
	void Update () {
	
	}
    public void OpenDeckChange(JSONObject data) {
        this.deckData = data;
        this.DeckChangeWrapper.SetActive(true);
        changeMode("index");
    }
    public void CloseDeckChange() {
        SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
        this.DeckChangeWrapper.SetActive(false);
        // An empty mode falls to the default case, resetting the wrappers to the selection menu
        // while the panel is hidden, so the next open starts there.
        changeMode(string.Empty);
    }
    void changeMode(string mode) {
        switch (mode) {
            case "index":
                this.initDeckIndex();
                this.SelectMenuWrapper.SetActive(true);
                this.ConfirmWrapper.SetActive(false);
                break;
            case "confirm":
                this.SelectMenuWrapper.SetActive(false);
                this.ConfirmWrapper.SetActive(true);
                break;
            default:
                this.SelectMenuWrapper.SetActive(true);
                this.ConfirmWrapper.SetActive(false);
                break;
        }
    }
    void initDeckIndex() {
        //配列の生成
        double now_using_deck_id = this.deckData.GetNumber("current_deck_data_id");
        JSONArray list = deckData.GetArray("deck_data_list");
        this.spSet();
        // The pool is built only on the first pass; later opens and reloads reuse the same
        // buttons.
        if (this.BtnList.Count == 0) {
            //ペア分のボタンをカバーする程度に
            UnityEngine.Object BtnPair = Resources.Load("DeckChange/ButtonPair");
            // One pair prefab per two decks, e.g. 5 decks gives Ceiling(2.5) = 3 pairs, which is 6
            // buttons; the sixth is hidden by the next loop.
            int arr_len = (int)System.Math.Ceiling(list.Length / 2.0);
            for (int i = 0; i < arr_len; i++) {
                GameObject pairBar = Instantiate(BtnPair) as GameObject;
                pairBar.transform.SetParent(this.ScrollView.transform.FindChild("Content"));
                pairBar.transform.localScale = Vector3.one;
                for (int j = 0; j < pairBar.transform.childCount; j++) {
                    // Expects the pair's children to be named SelectBtn0, SelectBtn1 and so on,
                    // one for each child index.
                    GameObject deckBtn = pairBar.transform.Find("SelectBtn" + j.ToString()).gameObject;
                    //最初にデリゲート
                    delegateDeckBtn(deckBtn);
                    //リストに
                    this.BtnList.Add(deckBtn);
                }
            }
        }
        // Buttons past the deck count are hidden so no stale deck can be picked.
        for (int i = list.Length; i < this.BtnList.Count; i++) {
            this.BtnList[i].SetActive(false);
        }
        for (int i = 0; i < list.Length; i++) {
            //色と数値のリセット
            this.BtnList[i].transform.FindChild("NowUsing").GetComponent<UnityEngine.UI.Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            this.BtnList[i].transform.FindChild("DeckName").GetComponent<UnityEngine.UI.Text>().text = list[i].Obj.GetString("deck_name");
            // The deck id is stored as the button name; deckChangeConfirm parses it back with
            // double.Parse to find the matching entry.
            this.BtnList[i].name = list[i].Obj.GetNumber("deck_data_id").ToString();
            this.BtnList[i].SetActive(true);
            //非活性
            if (this.deckData.GetNumber("deck_change") > 0) {
                this.BtnList[i].GetComponent<UnityEngine.UI.Button>().interactable = false;
            }
            else if(this.deckData.GetNumber("deck_change") <= 0) {
                this.BtnList[i].GetComponent<UnityEngine.UI.Button>().interactable = true;
            }
            //現在使っているデッキにチェックを入れる
            if (list[i].Obj.GetNumber("deck_data_id") == now_using_deck_id) {
                this.BtnList[i].transform.FindChild("NowUsing").GetComponent<UnityEngine.UI.Image>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                this.BtnList[i].GetComponent<UnityEngine.UI.Button>().interactable = false;
            }
        }
    }
    void spSet() {
        int sp = this.mainClass.Sp;
        int spMax = this.mainClass.SpMax;
        // Fill ratio for the gauge, e.g. sp 30 and spMax 120 give 0.25; Clamp01 caps it at 1 when
        // sp exceeds spMax. Only the x scale changes.
        float spRate = Mathf.Clamp01((float)sp / (float)spMax);
        this.SPLabel.GetComponent<UnityEngine.UI.Text>().text = sp.ToString();
        this.SPMAXLabel.GetComponent<UnityEngine.UI.Text>().text = spMax.ToString();
        RectTransform spGauge = this.SPGauge.GetComponent<UnityEngine.RectTransform>();
        spGauge.localScale = new Vector3(spRate, spGauge.localScale.y, spGauge.localScale.z);
    }
    /*デッキ変更の前段階*/
    void deckChangeConfirm(GameObject btn) {
        SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
        string deckName = string.Empty;
        string nextDeckName = string.Empty;
        double now_using_deck_id = this.deckData.GetNumber("current_deck_data_id");
        JSONArray list = deckData.GetArray("deck_data_list");
        Debug.Log(btn.name);
        this.changeMode("confirm");
        for(int i=0;i<list.Length;i++){
            if(list[i].Obj.GetNumber("deck_data_id")  == now_using_deck_id){
                deckName = list[i].Obj.GetString("deck_name");
            }
            // nextDeckID is assigned only when an entry's id equals the clicked button's name.
            if(list[i].Obj.GetNumber("deck_data_id") == double.Parse(btn.name)){
                nextDeckName = list[i].Obj.GetString("deck_name");
                nextDeckID = list[i].Obj.GetNumber("deck_data_id").ToString();
            }
        }
        //戦闘中かそうじゃないか
        if (this.uiManager.IsBattleTime) {
            this.TextInBattle.SetActive(true);
            this.TextPreBattle.SetActive(false);
        }
        else {
            this.TextInBattle.SetActive(false);
            this.TextPreBattle.SetActive(true);
        }
        this.BeforeName.GetComponent<UnityEngine.UI.Text>().text = deckName;
        this.AfterName.GetComponent<UnityEngine.UI.Text>().text = nextDeckName;
    }
    void deckChangePerform() {
        SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
        // Hands the remembered id string to the connector, then hides the panel.
        this.connector.DeckChangeReceiver(this.nextDeckID);
        this.CloseDeckChange();
    }
    void deckDataReload() {
        SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
        // Re-runs index mode on the stored deckData, refreshing SP and button states without
        // loading new deck data here.
        this.changeMode("index");
    }
}
