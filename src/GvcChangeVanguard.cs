/*
 * Runs the panel for changing party order between the vanguard and the rear guard. Start wires
 * each slot button to send its object name, which holds a member uid, through GvcJsonHolder, and
 * PullList asks the holder for the candidate list. Initialize then receives that list and shows
 * SP. It fills the back panel when the player is in the vanguard and the front panel otherwise,
 * along with the SP cost read from the context.
 */
using UnityEngine;
using UnityEngine.UI;
using Boomlagoon.JSON;

public class GvcChangeVanguard : MonoBehaviour {
	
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
	
	private JSONArray changeList;
	private GvcMain mainClass;
	private GvcJsonHolder connector;
	public Text FrontUseSP;
	public Text BackUseSP;
	public GameObject BlankTextFront;
	public GameObject BlankTextBack;

	void Start () {
		
		mainClass = GameObject.Find("GameManager").GetComponent<GvcMain>();
		connector = GameObject.Find("JsonDataHolder").GetComponent<GvcJsonHolder>();
		
		FrontPanel.SetActive(false);
		BackPanel.SetActive(false);
		
		// Listeners are added once here. Slots are reused and renamed on each Initialize, so a
		// click sends whichever uid the slot holds at that moment.
		for(int i = 0; i < VangurdList.Length; i++) {
			
			setEventVanguard(VangurdList[i]);
			
		}
		
		for(int i = 0; i < BackList.Length; i++) {
			
			setEventVanguard(BackList[i]);
			
		}
		
		CloseBtn.onClick.AddListener(panelClose);
		ReloadBtn.onClick.AddListener(reloadData);
		
		
	}
	
	private void setEventVanguard(GameObject obj) {
		obj.GetComponent<Button>().onClick.AddListener(() => {
						          selectMember(obj);
				 	          	 }
					  );
		
	}
	
	void Update () {
	
	}
	
	private void panelClose() {
		MainPanel.SetActive(false);
	}
	
	private void reloadData() {
		PullList();
	}
	
	public void PullList() {
		connector.vanguardChangeListReceiver();
	}
	
	public void Initialize(JSONObject data) {
		
		changeList = data.GetArray("party_list");
		
		spDisplay();
		
		if(mainClass.PlayerIsVangurad) {
			// A cost of 0 shows the no-SP text, which notes that it applies until 10 seconds
			// before the start; otherwise the text shows the cost, for example "(30SP消費)".
			if(connector.ContextData.GetObject("party_sequence_change").GetNumber("use_sp") == 0) {
				BackUseSP.text = "(消費SPなし<size=20>※開始10秒前まで</size>)";
			} else {
				BackUseSP.text = "(" + connector.ContextData.GetObject("party_sequence_change").GetNumber("use_sp").ToString() + "SP消費)";
			}
			FrontPanel.SetActive(false);
			BackPanel.SetActive(true);
			backPanelActivate();
			
		} else {
			if(connector.ContextData.GetObject("party_sequence_change").GetNumber("use_sp") == 0) {
				FrontUseSP.text = "(消費SPなし<size=20>※開始10秒前まで</size>)";
			} else {
				FrontUseSP.text = "(" + connector.ContextData.GetObject("party_sequence_change").GetNumber("use_sp").ToString() + "SP消費)";
			}
			BackPanel.SetActive(false);
			FrontPanel.SetActive(true);
			frontPanelActivate();
			
		}
		
	}
	
	private void spDisplay() {
		SP.text = mainClass.Sp.ToString();
		SPMax.text = mainClass.SpMax.ToString();
		// Gauge width is Sp over SpMax, for example 30 of 120 scales x to 0.25; SpMax must be
		// nonzero for the scale to be a finite number.
		float guageRate = (float)mainClass.Sp / (float)mainClass.SpMax;
		SPGuage.transform.localScale = new Vector3(guageRate, 1f,1f);
		
	}
	
	private void frontPanelActivate() 
	{
		for(int i = 0; i < VangurdList.Length; i++) {
			// Slots beyond the list length are hidden, and list entries beyond the slot count are
			// not shown.
			if(i < changeList.Length) {
				string imgname;
				double tempValue = changeList[i].Obj.GetNumber("card_mst_id");
				imgname = tempValue.ToString();
				string url = Gemini.GlobalDefine.GetApiServerUrl() + "/img/card/icon/" + imgname + ".jpg";
				// Icons are fetched from the API server by card master id, for example id 1234
				// gives the server URL followed by /img/card/icon/1234.jpg.
				iconSet(VangurdList[i].transform.FindChild("IconPlayer").GetComponent<UnityEngine.UI.Image>(), url);
				// The slot name becomes the member uid, which selectMember later sends as the
				// change target.
				VangurdList[i].name = changeList[i].Obj.GetNumber("uid").ToString();
				VangurdList[i].transform.FindChild("PlayerName").GetComponent<Text>().text = changeList[i].Obj.GetString("name");
				VangurdList[i].transform.FindChild("NumPower").GetComponent<Text>().text = changeList[i].Obj.GetNumber("total_power").ToString("N0");
				VangurdList[i].transform.FindChild("NumOmikuji").GetComponent<Text>().text = changeList[i].Obj.GetNumber("fortune_num").ToString();
				Text numAT;
				Text numDEF;
				
				  // Non-negative buffs show in blue with a plus sign, for example 5 as "+5";
				  // negative ones show in red with their own minus sign.
				  if (changeList[i].Obj.GetNumber("attack_effect") >= 0) {
					numAT = VangurdList[i].transform.FindChild("BuffInfo").transform.FindChild("NumAt").GetComponent<Text>();
					numAT.text = "<color=#00BAFFFF>+" + changeList[i].Obj.GetNumber("attack_effect").ToString() + "</color>";
				  }
				  else {
					numAT = VangurdList[i].transform.FindChild("BuffInfo").transform.FindChild("NumAt").GetComponent<Text>();
					numAT.text = "<color=#FD0000FF>" + changeList[i].Obj.GetNumber("attack_effect").ToString() + "</color>";
				  }
				  if (changeList[i].Obj.GetNumber("defense_effect") >= 0) {
					numDEF = VangurdList[i].transform.FindChild("BuffInfo").transform.FindChild("NumDef").GetComponent<Text>();
					numDEF.text = "<color=#00BAFFFF>+" + changeList[i].Obj.GetNumber("defense_effect").ToString() + "</color>";
				  }
				  else {
					numDEF = VangurdList[i].transform.FindChild("BuffInfo").transform.FindChild("NumDef").GetComponent<Text>();
					numDEF.text = "<color=#FD0000FF>" + changeList[i].Obj.GetNumber("defense_effect").ToString() + "</color>";
				  }
				VangurdList[i].SetActive(true);
			} else {
				VangurdList[i].SetActive(false);
			}
		}
		if(changeList.Length == 0) {
			BlankTextFront.SetActive(true);
		} else {
			BlankTextFront.SetActive(false);
		}
		
	}
	
	private void backPanelActivate()
	{
		float numOfRow;
		float panelHeight;
		float containerHeight = 170f;
		
		// The first ScrollRect under the back panel, inactive ones included, is scrolled back to
		// the top by resetting its content position.
		ScrollRect ScrollElement = BackPanel.GetComponentsInChildren<ScrollRect>(true)[0];
		ScrollElement.content.localPosition = Vector3.zero; 
		
		for(int i = 0; i < BackList.Length; i++) {
			if(i < changeList.Length) {
				string imgname;
				double tempValue = changeList[i].Obj.GetNumber("card_mst_id");
				imgname = tempValue.ToString();
				string url = Gemini.GlobalDefine.GetApiServerUrl() + "/img/card/icon/" + imgname + ".jpg";
				iconSet(BackList[i].transform.FindChild("IconPlayer").GetComponent<UnityEngine.UI.Image>(), url);
				BackList[i].transform.FindChild("PlayerName").GetComponent<Text>().text = changeList[i].Obj.GetString("name");
				BackList[i].transform.FindChild("NumPower").GetComponent<Text>().text = changeList[i].Obj.GetNumber("total_power").ToString("N0");
				BackList[i].transform.FindChild("NumOmikuji").GetComponent<Text>().text = changeList[i].Obj.GetNumber("fortune_num").ToString();
				BackList[i].name = changeList[i].Obj.GetNumber("uid").ToString();
				BackList[i].SetActive(true);
			} else {
				BackList[i].SetActive(false);
			}
		}
		if(changeList.Length == 0) {
			BlankTextBack.SetActive(true);
		} else {
			BlankTextBack.SetActive(false);
		}
		
		// Back slots sit two per row of 170 units, so for example 5 members give ceil(2.5) = 3
		// rows and a content height of 510.
		numOfRow = Mathf.Ceil(changeList.Length/2f);
		panelHeight =  numOfRow * containerHeight;
		ScrollContents.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, panelHeight);
	}
	
	private void iconSet(Image icon_box, string url) {
		
		// The sprite is assigned in the callback, whenever the holder supplies the texture.
		connector.LoadOrFindTexture(url, 
            (Texture2D texture) => {
	        Sprite sprite = Sprite.Create(texture, 
                new Rect(0, 0, texture.width, texture.height), 
                new Vector2(0.5f,0.5f));
				icon_box.sprite = sprite;
        }
		);
	}
	
	
	private void selectMember(GameObject obj) {
		Debug.Log("_________");
		// Sends the uid stored in the slot name and closes the whole panel.
		connector.vanguardChangeReceiver(obj.name);
		MainPanel.SetActive(false);
	}
	
	
}
