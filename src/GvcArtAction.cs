/*
 * Drives the art list, the art detail popup and the art status badges. ArtsPush does one of two
 * things: it shows the in-progress art from the context data's lhs entry, or it opens a paged list
 * whose buttons are built once from MainInstance.artsData. Picking a list button fills the shared
 * ArtParam holder and the popup, and ArtStart passes that ArtMstId to the JSON holder's
 * ArtActionReceiver. When ArtTimerManager is called, it reads lhs.art times and switches between a
 * countdown to activation and a countdown to the limit. The enemy buttons wired in Start show the
 * rhs art in the same popup and set artLabel, which overrides the status label until ArtPopUpClose
 * clears it.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Boomlagoon.JSON;
using UiEffect;
using Gemini;

public class GvcArtAction : MonoBehaviour {
	public GameObject ArtBtn;
	private int artPageNumber;
	/// <summary>
	/// One Button per entry of artsData, in the same order, filled by ArtsButtonsGenerate.
	/// </summary>
	private Button[] ArtBtns;

	private GvcUIBtnObjects uiObjects;
	public GameObject ArtsListWrapper;

	   /* Art Parameters */

	private int currentArtsPage;
	/// <summary>
	/// Page count, set by ArtsButtonsGenerate to the ceiling of artsData.Count / 4; it stays zero
	/// until the list is first built. currentArtsPage above is 1-based and starts at 1 in Start.
	/// </summary>
	private int artsPageNumber;

	public GameObject artPager0, artPager1, artPager2 , artPager3, artPager4;

	/// <summary>
	/// These two titles are toggled opposite each other. ArtTitleEnable shows when a list entry is
	/// selected; ArtTitleNow shows for in-progress or enemy arts and in the preparing state.
	/// </summary>
	public GameObject ArtTitleEnable, ArtTitleNow;
	public GameObject ArtListButtons;

	/// <summary>
	/// When true, ArtsPush shows the in-progress art popup instead of opening the list.
	/// </summary>
	private bool isArtNow;
	/// <summary>
	/// True until the first ArtsPush builds the list buttons, so the buttons are instantiated only
	/// once.
	/// </summary>
	private bool artPrepare;

	private GvcJsonHolder connector;

	/// <summary>
	/// Replaced in Start by the holder on ArtPopUp. ArtSelector writes the chosen id and name here,
	/// and ArtStart reads ArtMstId back.
	/// </summary>
	public ArtParamHolder ArtParam;

	public GameObject ArtPopUp;
	public GameObject ArtDesRangeObject;
	public GameObject ArtDesRange2Object;
	public GameObject ArtTimeObject;
	public GameObject ArtInitiatorObject;

	/// <summary>
	/// Status label override. When it is empty, ArtBtnPre and ArtBtnEnableNow write their own
	/// default text. ArtsDischarging and ArtsCharging set it, and ArtPopUpClose empties it.
	/// </summary>
	private string artLabel;

	/* Art Timer */
	private JSONObject lhs_art; 
	private JSONObject rhs_art; 
	public GameObject ArtTimerLeft;
	public GameObject ArtActivateLabel;
	public GameObject ArtLimitLabel;
	public GameObject ArtLeadtimeText;
	public GameObject ArtLimittimeText;
	public GameObject ArtTimeLabel;
	public Text ArtUsedText;

	/// <summary>
	/// When true, ArtBtnPre, ArtBtnEnableNow, ArtBtnEnable and ArtBtnDisable all return at once,
	/// which freezes the button groups and badges.
	/// </summary>
	public bool IsStopArtButtonUpdate;


	void Start () {
		artLabel = string.Empty;

		lhs_art = null;
		rhs_art = null;

		// Overwrites any inspector value, so ArtParam always refers to the popup's holder.
		ArtParam = ArtPopUp.GetComponent<ArtParamHolder> ();

		artPrepare = true;
		currentArtsPage = 1;

		uiObjects = this.GetComponent<GvcUIBtnObjects> ();
		connector = GameObject.Find ("JsonDataHolder").GetComponent<GvcJsonHolder> ();

		// The enemy art buttons open the popup with the rhs art, in its active or its preparing
		// form.
		uiObjects.EnemyArtOnBtn.onClick.AddListener (ArtsDischarging);
		uiObjects.EnemyArtReadyBtn.onClick.AddListener (ArtsCharging);
	}
	
	void Update () {
	}

	public bool IsArtNow
	{
		get { return isArtNow; }
		set { isArtNow = value; }
	}

	public void ArtsPush() {
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));

		GameObject middleBtn = uiObjects.MiddleBtns;
		CanvasGroup middleBtnCanvasGroup = uiObjects.MiddleBtns.GetComponent<CanvasGroup> ();

		// The in-progress case returns before the middle buttons are hidden, so they stay visible
		// behind the popup.
		if (isArtNow) {
        	ArtActivating();
        	return;
		}

		// Hidden by alpha and made non-interactable rather than deactivated; ArtListCloseExe
		// restores both.
		middleBtnCanvasGroup.alpha = 0.0f;
		middleBtnCanvasGroup.interactable = false;

		ArtListButtons.SetActive(true);

        if (artPrepare) {
            ArtsButtonsGenerate();
            artPrepare = false;
        }

        // The pager dots are rebuilt on every open, and pagerGenerate lights the first dot.
        pagerGenerate(artsPageNumber);

		uiObjects.ArtListClose.SetActive(true);
		OpenArtList();
	}

        /*    Arts functin   */
    public void OpenArtList() {
    	ArtsListWrapper.SetActive(true);
    }

	private void ArtActivating() {
		// Assumes lhs.art is present; ArtTimerManager is the method that guards against a missing
		// lhs.
		JSONObject artData = connector.ContextData.GetObject ("lhs").GetObject ("art");
		GameObject artIcon;
		long activateTime = (long)artData.GetNumber ("activate_time");
        long limitTime = (long)artData.GetNumber ("limit_time");
		System.DateTime now = Timecop.UtcNow;
        long currenttime = (long)(now - uiObjects.EpochStart).TotalSeconds;

        // Layout for an art in progress: second range line and initiator shown, first range and
        // lead time hidden, start button hidden.
        ArtTitleEnable.SetActive (false);
		ArtTitleNow.SetActive (true);

        long available_time = activateTime/1000 - currenttime;
        if (available_time < 0) {
        	available_time = limitTime/1000 - currenttime;
        }
		uiObjects.ArtStartBtn.gameObject.SetActive (false);
		ArtPopUp.SetActive (true);
		ButtonOffInArt ();

		// GameObject.Find returns only active objects, so ArtPopUp must be activated above before
		// these lookups.
		artIcon = GameObject.Find ("ArtIcon");
		GameObject.Find ("ArtTitleBarText").gameObject.GetComponent<Text> ().text = artData.GetString ("art_name");
		GameObject.Find ("ArtDesText").gameObject.GetComponent<Text> ().text = StringUtil.StripJsonMetaChars(artData.GetString ("art_effect"));
		
		ArtDesRangeObject.gameObject.SetActive (false);
		ArtTimeObject.gameObject.SetActive (false);
		ArtDesRange2Object.gameObject.SetActive (true);
		ArtInitiatorObject.gameObject.SetActive (true);

		GameObject.Find ("ArtRangeText2").gameObject.GetComponent<Text> ().text = artData.GetString ("art_range");
		GameObject.Find ("ArtInitiatorName").gameObject.GetComponent<Text> ().text = artData.GetString ("initiator_name");

		connector.GetArtIcon(artIcon, artData.GetString ("art_img"));
	}

    public void ArtsButtonsGenerate() {
        // Four slots per page in a 2x2 grid; each page is offset 640 units to the right of the one
        // before.
        Vector3 btn_pos_TopLeft = new Vector3 (10.0f, 39.0f, 0.0f);
        Vector3 btn_pos_TopRight = new Vector3 (362.0f, 39.0f, 0.0f);
        Vector3 btn_pos_BottomLeft = new Vector3 (10.0f, -37.0f, 0.0f);
        Vector3 btn_pos_BottomRight = new Vector3 (362.0f, -37.0f, 0.0f);
        Vector3 btn_pos = btn_pos_TopLeft;

        /*  Dynamic Arts  */
        artsPageNumber = (int) Mathf.Ceil (uiObjects.MainInstance.artsData.Count / 4f);
        ArtBtns = new Button[uiObjects.MainInstance.artsData.Count];

    	for (int i = 0; i < uiObjects.MainInstance.artsData.Count; i++) {
            // The slot comes from i % 4 and the page from i / 4. For example, i = 5 gives slot 1
            // (top right) on page 1, so x = 362 + 640 = 1002.
            switch (i % 4) {
            case 0:
                btn_pos = btn_pos_TopLeft;
                break;
            case 1:
                btn_pos = btn_pos_TopRight;
                break;
            case 2:
                btn_pos = btn_pos_BottomLeft;
                break;
            case 3:
                btn_pos = btn_pos_BottomRight;
                break;
            default:
                btn_pos = btn_pos_TopLeft;
                break;
            }
            btn_pos.x += (i / 4) * 640.0f;

            ArtData artData = uiObjects.MainInstance.artsData [i];
            GameObject btn_clone = (GameObject)Instantiate (ArtBtn);
            // Parenting to ArtsListWrapper lets ArtLeft and ArtRight slide every page by moving
            // that one object. Scale is reset after SetParent, because by default SetParent keeps
            // the world transform.
            btn_clone.transform.SetParent (this.ArtsListWrapper.transform);
            btn_clone.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
            btn_clone.transform.localPosition = btn_pos;

            ArtParam artParams = btn_clone.GetComponent<ArtParam> ();
            artParams.ArtName = artData.ArtName;
            artParams.ArtMstId = artData.ArtId;
            artParams.IsGuildAlreadyUsed = artData.IsGuildAlreadyUsed;
            artParams.ArtDescription = artData.ArtEffect;
            artParams.ArtRange = artData.ArtRange;
            artParams.ArtImg = artData.ArtImg;
            // Lead time is kept in milliseconds; ArtSelector divides by 1000 before formatting it.
            artParams.ArtLeadTime = (int)artData.LeadTime;
            artParams.ArtDuration = (int)artData.Duration;

            Text artName = btn_clone.transform.FindChild ("ArtNameText").gameObject.GetComponent<Text> ();
            ArtBtns[i] = btn_clone.GetComponent<Button> ();
            
            artName.text = artParams.ArtName;

            TextShrinker shrinker = artName.gameObject.GetComponent<TextShrinker> ();
            shrinker.Fit();

            // btn_clone is declared inside the loop body, so each listener captures its own
            // button.
            ArtBtns[i].onClick.AddListener(()=>ArtSelector(btn_clone));
        }
    }

    private void artDelegate(GameObject artButtonObj, Button btn) {
    	btn.onClick.AddListener (() => {
    		Debug.Log("ppppp");
		});
    }

	private void ArtSelector(GameObject artButton) {
		// Reads the values stored on the clicked button. A null name returns before the popup
		// opens.
		ArtParam artParamObj = artButton.GetComponent<ArtParam> ();
		ArtTitleEnable.SetActive (true);
		ArtTitleNow.SetActive (false);

		if (artParamObj.ArtName == null) {
			Debug.Log ("Art name is null");
			return;
		}
        Debug.Log ("Art selector");

        // Only the id and name move into the shared holder; ArtStart uses the id.
        this.ArtParam.ArtMstId = artParamObj.ArtMstId;
		this.ArtParam.ArtName = artParamObj.ArtName;

		ArtPopUp.SetActive (true);
		ButtonOffInArt ();

		// These lookups rely on ArtPopUp having just been activated.
		GameObject artIcon = GameObject.Find ("ArtIcon");
		GameObject.Find ("ArtTitleBarText").gameObject.GetComponent<Text> ().text = artParamObj.ArtName;
		GameObject.Find ("ArtDesText").gameObject.GetComponent<Text> ().text = artParamObj.ArtDescription;

		ArtDesRangeObject.gameObject.SetActive (true);
		ArtTimeObject.gameObject.SetActive (true);
		ArtDesRange2Object.gameObject.SetActive (false);
		ArtInitiatorObject.gameObject.SetActive (false);

		GameObject.Find ("ArtRangeText").gameObject.GetComponent<Text> ().text = artParamObj.ArtRange;
		// Milliseconds to seconds. For example, 90000 becomes 90 before FormatTime.
		GameObject.Find ("ArtDesLeadTimeText").gameObject.GetComponent<Text> ().text = uiObjects.FormatTime(artParamObj.ArtLeadTime/1000);

		connector.GetArtIcon(artIcon, artParamObj.ArtImg);

		// An art the guild has already used shows the used text and hides the start button, so it
		// can't be started again.
		if (artParamObj.IsGuildAlreadyUsed) {
			ArtUsedText.gameObject.SetActive (true);
			uiObjects.ArtStartBtn.gameObject.SetActive (false);
		} else {
			ArtUsedText.gameObject.SetActive (false);
			uiObjects.ArtStartBtn.gameObject.SetActive (true);
        }
        
        SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));
    }
    
        /* ArtPopUp */
        // option method
	public void ButtonOnInArt() {

		uiObjects.GreyOutObject.SetActive (false);
	}

	public void ButtonOffInArt() {

		uiObjects.GreyOutObject.SetActive (true);
	}

		/* ArtsList */
	public void ArtLeft() {
		// Page p rests at x = -640 * (p - 1), so 640 + (1 - p) * 640 is the position of page p -
		// 1. For example, p = 3 gives -640, which is page 2.
		Vector3 nowPosition = new Vector3 (640.0f, 0.0f, 0.0f);

		nowPosition.x += (1-currentArtsPage) * 640.0f;
		nowPosition.y = 0.0f;
		nowPosition.z = 0.0f;
		Debug.Log ("Right art button pressed");

		currentArtsPage--;
		// Going left from page 1 wraps to the last page. For example, with 3 pages the target is
		// -1280.
		if (currentArtsPage < 1) {
			currentArtsPage = artsPageNumber;
			nowPosition.x = -640 * (artsPageNumber - 1);
			nowPosition.y = 0.0f;
			nowPosition.z = 0.0f;
		}

		artPagerBlink (currentArtsPage);

		// Moves the wrapper's local position over one second, carrying every page with it.
		iTween.MoveTo (ArtsListWrapper, iTween.Hash ("position", nowPosition, "islocal", true, "time", 1));
	}

	public void ArtRight() {
		// -640 + (1 - p) * 640 = -640p, which is the position of page p + 1. For example, p = 1
		// gives -640, which is page 2.
		Vector3 nowPosition = new Vector3 (-640.0f, 0.0f, 0.0f);

		nowPosition.x += (1-currentArtsPage) * 640.0f;
		nowPosition.y = 0.0f;
		nowPosition.z = 0.0f;
		Debug.Log ("Left art button pressed");

		currentArtsPage++;
		// Going right from the last page wraps back to page 1 at x = 0.
		if (currentArtsPage > artsPageNumber) {
			currentArtsPage = 1;
			nowPosition.x = 0.0f;
			nowPosition.y = 0.0f;
			nowPosition.z = 0.0f;
		}

		artPagerBlink (currentArtsPage);

		iTween.MoveTo (ArtsListWrapper, iTween.Hash ("position", nowPosition, "islocal", true, "time", 1));
	}

	/// <summary>
	/// Turns every dot off, then lights the dot for the 1-based current_num. Each dot is ArtPager_i
	/// with PagerOn_i and PagerOff_i children, where i is 0-based.
	/// </summary>
	private void artPagerBlink(int current_num) {
		GameObject tmp = GameObject.Find ("ArtPagerWrapper");
		for (int i = 0; i < artsPageNumber; i++) {
			tmp.transform.FindChild ("ArtPager_" + i.ToString()).transform.Find(("PagerOn_" + i.ToString())).gameObject.SetActive (false);
			tmp.transform.FindChild ("ArtPager_" + i.ToString()).transform.Find(("PagerOff_" + i.ToString())).gameObject.SetActive (true);
		}

		tmp.transform.FindChild ("ArtPager_" + (current_num - 1).ToString()).transform.Find(("PagerOn_" + (current_num - 1).ToString())).gameObject.SetActive (true);
		tmp.transform.FindChild ("ArtPager_" + (current_num - 1).ToString()).transform.Find(("PagerOff_" + (current_num - 1).ToString())).gameObject.SetActive (false);
	}

	private void pagerGenerate(int number) {
		int art_page_num = number;
		// Up to five dots are supported. The unused ones are hidden from ArtPager_4 downward; for
		// example, 3 pages hide ArtPager_4 and ArtPager_3.
		int unused_pager_c = 5 - art_page_num;
		GameObject artDispPager = GameObject.Find ("ArtPagerWrapper");

		for (int i = 0; i < unused_pager_c; i++) {
			artDispPager.transform.FindChild ("ArtPager_" + (4-i).ToString()).gameObject.SetActive (false);
        }

		for (int i = 0; i < art_page_num; i++) {
			artDispPager.transform.FindChild ("ArtPager_" + i.ToString()).transform.Find(("PagerOn_" + i.ToString())).gameObject.SetActive (false);
			artDispPager.transform.FindChild ("ArtPager_" + i.ToString()).transform.Find(("PagerOff_" + i.ToString())).gameObject.SetActive (true);
		}

        Debug.Log (number);
		// The wrapper is shifted left as more dots show, keeping the row centred. A count outside
		// 1..5 leaves the position unchanged.
		switch (art_page_num) {
            case 1:
            	artDispPager.transform.localPosition = new Vector3 (93f, -80f, 0f);
                break;
            case 2:
                artDispPager.transform.localPosition = new Vector3 (79f, -80f, 0f);
                break;
            case 3:
                artDispPager.transform.localPosition = new Vector3 (63f, -80f, 0f);
                break;
            case 4:
            	artDispPager.transform.localPosition = new Vector3 (47f, -80f, 0f);
                break;
            case 5:
            	artDispPager.transform.localPosition = new Vector3 (30f, -80f, 0f);
                break;
        }
		artPager0.transform.Find ("PagerOn_0").gameObject.SetActive (true);
		artPager0.transform.Find ("PagerOff_0").gameObject.SetActive (false);
	}

	public void ArtListClosePush() {
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_POPUP_01"));

		ArtListCloseExe();
	}

	/// <summary>
	/// Undoes ArtsPush: hides the list and its close button and restores the middle buttons.
	/// ArtStart calls it too.
	/// </summary>
	public void ArtListCloseExe() {
		ArtListButtons.SetActive (false);

		GameObject middleBtn = uiObjects.MiddleBtns;
		CanvasGroup middleBtnCanvasGroup = uiObjects.MiddleBtns.GetComponent<CanvasGroup> ();

		uiObjects.ArtListClose.SetActive (false);
		ArtsListWrapper.SetActive (false);

		middleBtnCanvasGroup.alpha = 1.0f;
		middleBtnCanvasGroup.interactable = true;
	}

	/* Arts Popup Exit/Init*/
	public void ArtPopUpClosePush() {
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_POPUP_01"));

		ArtPopUpClose();
	}

	/// <summary>
	/// Shrinks the status background from the 180 width set by the enemy views back to 100. It also
	/// empties both the label and artLabel, so later state updates write their default text. The
	/// null checks skip objects that aren't active.
	/// </summary>
	public void ArtPopUpClose() {
		GameObject gvtArtRangeText = GameObject.Find ("ArtDesText");
		Vector3 pos;

		if (gvtArtRangeText != null) {
			pos = gvtArtRangeText.GetComponent<Transform> ().localPosition;
		}

        GameObject activateBg;
        activateBg = GameObject.Find("ArtTitleBgNowActivate/BgSindex");
        if (activateBg!=null) {
            activateBg.GetComponent<RectTransform>().sizeDelta = new Vector2(100,36);
        }

		GameObject artStatusText;
        artStatusText = GameObject.Find("ArtTitleBgNowActivate/SindexLabel");
        if (artStatusText != null) {
            artStatusText.GetComponent<Text>().text = artLabel = string.Empty;
        } 
		ArtPopUp.SetActive (false);
		ButtonOnInArt ();
	}

		/* Arts function */
	public void ArtStart() {
		Debug.Log (this.ArtParam.ArtMstId);
		connector.ArtActionReceiver (this.ArtParam.ArtMstId);

		ArtPopUp.SetActive (false);
		ButtonOnInArt ();

		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));

		ArtListCloseExe ();
	}

	public void ArtTimerManager() {
		// Returns with no change when the context has no lhs entry.
		if (connector.ContextData.GetObject ("lhs") == null) {
			return;
		}

		JSONObject artData = connector.ContextData.GetObject ("lhs").GetObject ("art");
 
		// An empty art object means no art is running; the timer and both labels are hidden.
		if (artData.values.Count == 0) {
            if (ArtTimerLeft.activeSelf) {
                ArtTimerLeft.SetActive(false);
				ArtActivateLabel.SetActive (false);
				ArtLimitLabel.SetActive (false);
			}
			return;
		}

        if (!ArtTimerLeft.activeSelf) {
			ArtTimerLeft.SetActive(true);
        }

        System.DateTime now = Timecop.UtcNow;
        long currenttime = (long)(now - uiObjects.EpochStart).TotalSeconds;

        // The server times are epoch milliseconds, turned into seconds here to compare with
        // currenttime, which counts seconds since uiObjects.EpochStart.
        long activateTime = (long)artData.GetNumber ("activate_time")/1000;
        long limitTime = (long)artData.GetNumber ("limit_time")/1000;


		// Both times in the future is the preparing phase; activation passed with the limit still
		// ahead is the active phase. For example, with now = 1000 s, activate = 1060000 ms and
		// limit = 1200000 ms, this shows a 60 s countdown. At now = 1100 s the second branch shows
		// 100 s left. If activation equals now exactly, or the limit has passed, neither branch
		// runs and the last display stays.
		if (activateTime - currenttime > 0 && limitTime - currenttime > 0) {
			activateText ();
			// The colours are set only when the label turns on, so the restyle happens once per
			// phase switch and not on every call.
			if (!ArtActivateLabel.activeSelf) {
				ArtActivateLabel.SetActive (true);

				ArtTimeLabel.GetComponent<GradientColor> ().colorTop = new Color (1.0f, 0.0f, 0.0f);
				ArtTimeLabel.GetComponent<GradientColor> ().colorBottom = new Color (0.705f, 0.0f, 0.0f);
				ArtTimeLabel.GetComponent<Shadow> ().effectColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
				ArtTimeLabel.GetComponent<Outline> ().effectColor = new Color (1.0f, 1.0f, 1.0f, 0.5f);

			}
			if (ArtLimitLabel.activeSelf) {
				ArtLimitLabel.SetActive (false);
			}
			ArtBtnPre ();
			activateTimeCount (activateTime - currenttime);
            
		} else if (activateTime - currenttime < 0 && limitTime - currenttime > 0) {
			limitText ();
			if (ArtActivateLabel.activeSelf) {
				ArtActivateLabel.SetActive (false);
			}
			if (!ArtLimitLabel.activeSelf) {
                Debug.Log ("change_color");
				ArtLimitLabel.SetActive (true);

				ArtTimeLabel.GetComponent<GradientColor> ().colorTop = new Color(1.0f, 0.96f, 0.552f);
				ArtTimeLabel.GetComponent<GradientColor> ().colorBottom = new Color(1f, 0.68f, 0f, 1f);
				ArtTimeLabel.GetComponent<Shadow> ().effectColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);
				ArtTimeLabel.GetComponent<Outline> ().effectColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);
			}
			ArtBtnEnableNow ();
			limitTimeCount (limitTime - currenttime);
		}
	}

	private void activateText () {
		ArtLeadtimeText.SetActive (true);
		ArtLimittimeText.SetActive (false);
	}

	private void activateTimeCount(long time) {
		
		Text artTimeText = ArtTimeLabel.GetComponent<Text> ();
		// Seconds, narrowed to int for FormatTime.
		artTimeText.text = uiObjects.FormatTime((int)time);
	}

	private void limitTimeCount(long time) {

		Text artTimeText = ArtTimeLabel.GetComponent<Text> ();
		artTimeText.text = uiObjects.FormatTime ((int)time);
	}

	private void limitText () {
		ArtLeadtimeText.SetActive (false);
		ArtLimittimeText.SetActive (true);
	}
    
	/// <summary>
	/// Preparing state: the preparing badge shows on the front, rear and rear siege groups, and the
	/// start button group is hidden. Clearing IsArtBtnDisabled lets a later ArtBtnDisable take
	/// effect again.
	/// </summary>
	public void ArtBtnPre() {
        if (IsStopArtButtonUpdate) { return; }

		uiObjects.FrontArtBtnGroup.BtnEnable (true);
		uiObjects.RearArtBtnGroup.BtnEnable (true);

		uiObjects.FrontArtNowBadge.SetActive (false);
		uiObjects.FrontArtPreBadge.SetActive (true);
		uiObjects.FrontArtCanBadge.SetActive (false);

		uiObjects.RearArtNowBadge.SetActive (false);
		uiObjects.RearArtPreBadge.SetActive (true);
		uiObjects.RearArtCanBadge.SetActive (false);

		uiObjects.RearSiegeArtNowBadge.SetActive (false);
		uiObjects.RearSiegeArtCanBadge.SetActive (false);
		uiObjects.RearSiegeArtPreBadge.SetActive (true);

		ArtTitleEnable.SetActive (false);
		ArtTitleNow.SetActive (true);
        
		uiObjects.ArtStartBtnGroup.BtnHide ();
		uiObjects.IsArtBtnDisabled = false;

        GameObject artPre;
        artPre = GameObject.Find("ArtTitleBgNowActivate/SindexLabel");
        if (artPre!=null) {
            // A label set by the enemy views takes priority over the default preparing text.
            if (artLabel.Equals(string.Empty)) {
                artPre.GetComponent<Text>().text = "準備中";
            } else {
                artPre.GetComponent<Text>().text = artLabel;
            }
        }
	}

	/// <summary>
	/// Active state: the same groups as ArtBtnPre, but the now badges show.
	/// </summary>
	public void ArtBtnEnableNow() {
        if (IsStopArtButtonUpdate) { return; }

		uiObjects.FrontArtBtnGroup.BtnEnable (true);
		uiObjects.RearArtBtnGroup.BtnEnable (true);

		uiObjects.FrontArtNowBadge.SetActive (true);
		uiObjects.FrontArtCanBadge.SetActive (false);
		uiObjects.FrontArtPreBadge.SetActive (false);

		uiObjects.RearArtNowBadge.SetActive (true);
		uiObjects.RearArtCanBadge.SetActive (false);
		uiObjects.RearArtPreBadge.SetActive (false);

		uiObjects.RearSiegeArtNowBadge.SetActive (true);
		uiObjects.RearSiegeArtCanBadge.SetActive (false);
		uiObjects.RearSiegeArtPreBadge.SetActive (false);

		uiObjects.ArtStartBtnGroup.BtnHide ();
		uiObjects.IsArtBtnDisabled = false;

        GameObject artNow;
        artNow = GameObject.Find("ArtTitleBgNowActivate/SindexLabel");
        if (artNow!=null) {
            if (artLabel.Equals(string.Empty)) {
                artNow.GetComponent<Text>().text = "発動中";
            } else {
                artNow.GetComponent<Text>().text = artLabel;
            }
        }
	}

	/// <summary>
	/// Ready state: can badges show and the start button group appears. The status label is left
	/// unchanged.
	/// </summary>
	public void ArtBtnEnable() {
        if (IsStopArtButtonUpdate) { return; }

		uiObjects.FrontArtBtnGroup.BtnEnable (true);
		uiObjects.RearArtBtnGroup.BtnEnable (true);

		uiObjects.FrontArtNowBadge.SetActive (false);
		uiObjects.FrontArtPreBadge.SetActive (false);
		uiObjects.FrontArtCanBadge.SetActive (true);

		uiObjects.RearArtNowBadge.SetActive (false);
		uiObjects.RearArtPreBadge.SetActive (false);
		uiObjects.RearArtCanBadge.SetActive (true);

		uiObjects.RearSiegeArtNowBadge.SetActive (false);
		uiObjects.RearSiegeArtCanBadge.SetActive (true);
		uiObjects.RearSiegeArtPreBadge.SetActive (false);

		uiObjects.ArtStartBtnGroup.BtnShow ();
		uiObjects.IsArtBtnDisabled = false;
        
	}

	public void ArtBtnDisable() {
        if (IsStopArtButtonUpdate) { return; }
        // Repeated calls do nothing until one of the enable methods clears IsArtBtnDisabled.
        if (uiObjects.IsArtBtnDisabled) { return; }

        if (uiObjects == null) { Debug.Log ("uiObjects is Null"); }
        if (uiObjects.FrontArtBtnGroup == null) { Debug.Log ("uiObjects.FrontArtBtnGroup is Null"); }
        
		uiObjects.FrontArtBtnGroup.BtnDisable (true);
		uiObjects.RearArtBtnGroup.BtnDisable (true);

		uiObjects.FrontArtNowBadge.SetActive (false);
		uiObjects.FrontArtCanBadge.SetActive (false);
		uiObjects.FrontArtPreBadge.SetActive (false);

		uiObjects.RearArtNowBadge.SetActive (false);
		uiObjects.RearArtCanBadge.SetActive (false);
		uiObjects.RearArtPreBadge.SetActive (false);

		uiObjects.RearSiegeArtNowBadge.SetActive (false);
		uiObjects.RearSiegeArtCanBadge.SetActive (false);
		uiObjects.RearSiegeArtPreBadge.SetActive (false);

		uiObjects.IsArtBtnDisabled = true;
	}

	public void ArtsDischarging() {
		// Reads the rhs art and returns with no change if it or its art entry is missing.
		JSONObject activateArt = connector.ContextData.GetObject ("rhs");
		if (activateArt == null) {
			return;
		}

		activateArt = activateArt.GetObject ("art");
		if (activateArt == null) {
			return;
		}

		string iconObject = activateArt.GetString ("art_img");
		string titleText = activateArt.GetString ("art_name");
		string descriptionText = StringUtil.StripJsonMetaChars(activateArt.GetString ("art_effect"));
		string rangeText = activateArt.GetString ("art_range");

		ArtTitleEnable.SetActive (false);
		ArtTitleNow.SetActive (true);

		ArtDesRangeObject.gameObject.SetActive (false);
		ArtDesRange2Object.gameObject.SetActive (true);
		ArtInitiatorObject.gameObject.SetActive (false);
		ArtTimeObject.gameObject.SetActive (false);
		
		uiObjects.ArtStartBtn.gameObject.SetActive (false);

		ArtPopUp.SetActive (true);
		ButtonOffInArt ();

		connector.GetArtIcon(GameObject.Find ("ArtIcon"), iconObject);

		// The title moves left to x = -70 and the status background widens to 180 to fit this
		// label. ArtPopUpClose resets the width.
		Vector3 pos = GameObject.Find ("ArtTitleBarText").GetComponent<Transform> ().localPosition;
		GameObject.Find ("ArtTitleBarText").GetComponent<Transform> ().localPosition = new Vector3 (-70f, pos.y, pos.z);
		GameObject.Find ("ArtTitleBgNowActivate/BgSindex").GetComponent<RectTransform>().sizeDelta = new Vector2 (180f, 36f);
		// Storing the text in artLabel keeps it on the status label through later ArtBtnPre and
		// ArtBtnEnableNow calls.
		GameObject.Find ("ArtTitleBgNowActivate/SindexLabel").GetComponent<Text>().text = artLabel = "敵奥義発動中";

		GameObject.Find ("ArtTitleBarText").gameObject.GetComponent<Text> ().text = titleText;
		GameObject.Find ("ArtDesText").gameObject.GetComponent<Text> ().text = descriptionText;
		GameObject.Find("ArtRangeText2").gameObject.GetComponent<Text> ().text = rangeText;
	}

	/// <summary>
	/// Same popup as ArtsDischarging; only the status label text differs.
	/// </summary>
	public void ArtsCharging() {
		JSONObject activateArt = connector.ContextData.GetObject ("rhs");
		if (activateArt == null) {
			return;
		}

		activateArt = activateArt.GetObject ("art");
		if (activateArt == null) {
			return;
		}

		string iconObject = activateArt.GetString ("art_img");
		string titleText = activateArt.GetString ("art_name");
		string descriptionText = StringUtil.StripJsonMetaChars(activateArt.GetString ("art_effect"));
		string rangeText = activateArt.GetString ("art_range");

		ArtTitleEnable.SetActive (false);
		ArtTitleNow.SetActive (true);

		ArtDesRangeObject.gameObject.SetActive (false);
		ArtDesRange2Object.gameObject.SetActive (true);
		ArtInitiatorObject.gameObject.SetActive (false);
		ArtTimeObject.gameObject.SetActive (false);
		
		uiObjects.ArtStartBtn.gameObject.SetActive (false);

		ArtPopUp.SetActive (true);
		ButtonOffInArt ();

		connector.GetArtIcon(GameObject.Find ("ArtIcon"), iconObject);

		Vector3 pos = GameObject.Find ("ArtTitleBarText").GetComponent<Transform> ().localPosition;
		GameObject.Find ("ArtTitleBarText").GetComponent<Transform> ().localPosition = new Vector3 (-70f, pos.y, pos.z);
		GameObject.Find ("ArtTitleBgNowActivate/BgSindex").GetComponent<RectTransform>().sizeDelta = new Vector2 (180f, 36f);
		GameObject.Find ("ArtTitleBgNowActivate/SindexLabel").GetComponent<Text>().text = artLabel = "敵奥義準備中";

		GameObject.Find ("ArtTitleBarText").gameObject.GetComponent<Text> ().text = titleText;
		GameObject.Find ("ArtDesText").gameObject.GetComponent<Text> ().text = descriptionText;
		GameObject.Find("ArtRangeText2").gameObject.GetComponent<Text> ().text = rangeText;
	}

	/// <summary>
	/// Stores art_obj only when flag is true; false keeps the earlier value.
	/// </summary>
	public void setRightArtsTimer(bool flag, JSONObject art_obj) {
		if (flag) {
			rhs_art = art_obj;
		}
	}
}
