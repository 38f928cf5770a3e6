/*
 * Shows the panel for changing party order and sends the player's choice. PullList asks JsonHolder
 * for the change list, and Initialize takes a JSON object holding party_list and fills a panel.
 * Vanguard players get the scrolling back panel; other players get the front panel. Every slot
 * button is wired once in Start to selectMember, which sends the slot's GameObject name. Both
 * activate methods set that name to the entry's uid, so the click sends that player's uid.
 */
using UnityEngine;
using UnityEngine.UI;
using Boomlagoon.JSON;
using Gemini;

public class ChangeVanguard : MonoBehaviour {
    public GameObject[] VangurdList;
    public GameObject[] BackList;
    public GameObject FrontPanel;
    public GameObject BackPanel;
    public GameObject MainPanel;
    public Button CloseBtn;
    public Button ReloadBtn;
    public GameObject ScrollContents;
    public Text SP;
    public Text SPMax;
    public GameObject SPGuage;
    JSONArray changeList;
    Main mainClass;
    JsonHolder connector;
    public Text FrontUseSP;
    public Text BackUseSP;
    public GameObject BlankTextFront;
    public GameObject BlankTextBack;

    void Start () {
        mainClass = GameObject.Find ("GameManager").GetComponent<Main>();
        connector = GameObject.Find ("JsonDataHolder").GetComponent<JsonHolder>();
        FrontPanel.SetActive (false);
        BackPanel.SetActive (false);
        for (int i=0;i<VangurdList.Length;i++){
            setEventVanguard(VangurdList[i]);
        }
        for (int j=0;j<BackList.Length;j++){
            setEventVanguard(BackList[j]);
        }
        // Closing only hides MainPanel; the list is fetched again when ReloadBtn is pressed.
        CloseBtn.onClick.AddListener(() => panelClose());
        ReloadBtn.onClick.AddListener(() => reloadData());
    }

    void setEventVanguard(GameObject obj)
    {
        // The lambda captures obj, so each button reports its own slot even though every slot uses
        // the same method.
        obj.GetComponent<Button>().onClick.AddListener(()=>selectMember(obj));
    }

    void Update(){
    }

    void panelClose(){
        MainPanel.SetActive (false);
    }

    void reloadData(){
        PullList ();
    }

    public void PullList(){
        connector.vanguardChangeListReceiver ();
    }

    public void Initialize(JSONObject data){
        changeList = data.GetArray ("party_list");
        spDisplay ();
        if (mainClass.PlayerIsVangurad) {
            // When use_sp is 0 a fixed notice text is shown; otherwise the SP cost is written
            // between parentheses. The same rule runs for the front label in the other branch.
            if (connector.ContextData.GetObject ("party_sequence_change").GetNumber ("use_sp") == 0){
                BackUseSP.text = "(消費SPなし<size=20>※合戦開始10秒前まで</size>)";
            } else {
                BackUseSP.text = "(" + connector.ContextData.GetObject ("party_sequence_change").GetNumber ("use_sp").ToString () + "SP消費)";
            }
            FrontPanel.SetActive (false);
            BackPanel.SetActive (true);
            backPanelActivate ();
        }else{
            if (connector.ContextData.GetObject ("party_sequence_change").GetNumber ("use_sp") == 0){
                FrontUseSP.text = "(消費SPなし<size=20>※合戦開始10秒前まで</size>)";
            } else {
                FrontUseSP.text = "(" + connector.ContextData.GetObject ("party_sequence_change").GetNumber ("use_sp").ToString () + "SP消費)";
            }
            BackPanel.SetActive (false);
            FrontPanel.SetActive (true);
            frontPanelActivate ();
        }
    }

    void spDisplay(){
        SP.text = mainClass.Sp.ToString();
        SPMax.text = mainClass.SpMax.ToString ();
        // The gauge is scaled along x by the SP ratio, for example Sp 30 and SpMax 120 give 0.25.
        float cntsp = (float)mainClass.Sp / (float)mainClass.SpMax;
        SPGuage.transform.localScale = new Vector3 (cntsp, 1, 1);
    }

    void frontPanelActivate(){
        for (int i = 0; i < VangurdList.Length; i++) {
            // Only as many slots as there are entries are filled and shown; the others are hidden,
            // and entries beyond the slot count are not displayed.
            if (i < changeList.Length){
                double _mstId = changeList [i].Obj.GetNumber ("card_mst_id");
                string imgName = _mstId.ToString();
                string loadUrl = GlobalDefine.GetApiServerUrl () + "/img/card/icon/" + imgName + ".jpg" ;
                iconSet(VangurdList[i].transform.FindChild("IconPlayer").GetComponent<Image>(), loadUrl);
                VangurdList [i].name = changeList [i].Obj.GetNumber ("uid").ToString ();
                VangurdList [i].transform.FindChild ("PlayerName").GetComponent<Text> ().text = changeList [i].Obj.GetString ("name");
                // The N0 format prints the number with no decimals and with group separators.
                VangurdList [i].transform.FindChild ("NumPower").GetComponent<Text> ().text = changeList [i].Obj.GetNumber ("total_power").ToString ("N0");
                VangurdList [i].transform.FindChild ("NumOmikuji").GetComponent<Text> ().text = changeList [i].Obj.GetNumber ("fortune_num").ToString ();
                // Zero or positive effects are drawn in the first color with an explicit plus
                // sign; negative ones use the second color and keep their own minus sign.
                if (changeList [i].Obj.GetNumber ("attack_effect") >= 0) {
                    Text attackChange = VangurdList [i].transform.FindChild ("BuffInfo").transform.FindChild ("NumAt").GetComponent<Text> ();
                    attackChange.text = "<color=#00BAFFFF>+" + changeList [i].Obj.GetNumber ("attack_effect").ToString ("N0") + "</color>";
                } else {
                    Text attackChange = VangurdList [i].transform.FindChild ("BuffInfo").transform.FindChild ("NumAt").GetComponent<Text> ();
                    attackChange.text = "<color=#FD0000FF>" + changeList [i].Obj.GetNumber ("attack_effect").ToString ("N0") + "</color>";
                }

                if (changeList [i].Obj.GetNumber ("defense_effect") >= 0) {
                    Text defChange = VangurdList [i].transform.FindChild ("BuffInfo").transform.FindChild ("NumDef").GetComponent<Text> ();
                    defChange.text = "<color=#00BAFFFF>+" + changeList [i].Obj.GetNumber ("defense_effect").ToString ("N0") + "</color>";
                } else {
                    Text defChange = VangurdList [i].transform.FindChild ("BuffInfo").transform.FindChild ("NumDef").GetComponent<Text> ();
                    defChange.text = "<color=#FD0000FF>" + changeList [i].Obj.GetNumber ("defense_effect").ToString ("N0") + "</color>";
                }
                VangurdList [i].SetActive (true);
            } else {
                VangurdList [i].SetActive (false);
            }
        }

        if (changeList.Length == 0) {
            BlankTextFront.SetActive (true);
        } else {
            BlankTextFront.SetActive (false);
        }
    }

    void backPanelActivate(){
        float rowNum;
        float contentHeight;
        float colHeight = 170f;
        ScrollRect backScroll = BackPanel.GetComponentsInChildren<ScrollRect>(true)[0];
        // Resetting the content position scrolls the list back to the top each time the panel is
        // filled.
        backScroll.content.localPosition = Vector3.zero;
        for (int i = 0; i < BackList.Length; i++) {
            if (i < changeList.Length){
                double _mstId = changeList [i].Obj.GetNumber ("card_mst_id");
                string imgName = _mstId.ToString();
                string loadUrl = GlobalDefine.GetApiServerUrl () + "/img/card/icon/" + imgName + ".jpg" ;
                iconSet(BackList[i].transform.FindChild("IconPlayer").GetComponent<Image>(), loadUrl);

                BackList [i].transform.FindChild ("PlayerName").GetComponent<Text> ().text = changeList [i].Obj.GetString ("name");
                BackList [i].transform.FindChild ("NumPower").GetComponent<Text> ().text = changeList [i].Obj.GetNumber ("total_power").ToString ("N0");
                BackList [i].transform.FindChild ("NumOmikuji").GetComponent<Text> ().text = changeList [i].Obj.GetNumber ("fortune_num").ToString ();
                BackList [i].name = changeList [i].Obj.GetNumber ("uid").ToString ();
                BackList [i].SetActive (true);
            } else {
                BackList [i].SetActive (false);
            }
        }
        if (changeList.Length == 0) {
            BlankTextBack.SetActive (true);
        } else {
            BlankTextBack.SetActive (false);
        }
        // Entries are laid out two per row at 170 units each, so 5 entries need 3 rows and a
        // content height of 510.
        rowNum = Mathf.Ceil (changeList.Length / 2f);
        contentHeight = rowNum*colHeight;
        ScrollContents.GetComponent<RectTransform>().sizeDelta = new Vector2 (0, contentHeight);
    }

    void iconSet(Image icon_box, string url){
        // The texture arrives through a callback, so the icon may update after the panel is
        // already visible.
        connector.LoadOrFindTexture(url, (Texture2D texture) =>{
            // The sprite covers the whole texture and is pivoted at its center.
            Sprite receive_sprite = Sprite.Create(texture as Texture2D, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            icon_box.sprite = receive_sprite;
        });
    }

    void selectMember(GameObject obj){
        Debug.Log ("_________");
        // obj.name holds the uid set when the panel was filled; the panel closes right after the
        // request is sent.
        connector.vanguardChangeReceiver (obj.name);
        MainPanel.SetActive (false);
    }
}
