/*
 * Builds a paged list of art buttons, shows a detail popup for a chosen entry or for the art
 * currently carried in the connector's ContextData, sends the chosen id through ArtActionReceiver,
 * and keeps a countdown and badge set in step with the own art's activate_time and limit_time.
 * ArtsPush builds the buttons once, then shows the pager and list; a button click fills the popup
 * through ArtSelector, and ArtStart sends that entry's id. currentArtsPage and artsPageNumber are
 * shared by the pager and the ArtLeft/ArtRight scrolling. The enemy popups write artLabel, which
 * overrides the status text in ArtBtnPre and ArtBtnEnableNow until ArtPopUpClose clears it. Start
 * must run first, because it resolves uiObjects and connector, which every other method uses.
 */
using System;
using System.Collections.Generic;
using Gemini;
using UnityEngine;
using UnityEngine.UI;

public class ArtAction : MonoBehaviour
{
    /// <summary>
    /// Prefab cloned once per artsData entry in ArtsButtonsGenerate; it needs ArtParam, Button and
    /// a child named ArtNameText with a TextShrinker.
    /// </summary>
    public GameObject ArtBtn;
    private int artPageNumber;
    /// <summary>
    /// Holds one Button per artsData entry, at the same index as that entry.
    /// </summary>
    private UnityEngine.UI.Button[] ArtBtns;
    private UIBtnObjects uiObjects;
    /// <summary>
    /// Parent of every cloned button; ArtLeft and ArtRight slide it by 640 local units per page.
    /// </summary>
    public GameObject ArtsListWrapper;
    /// <summary>
    /// 1-based page index, set to 1 in Start and wrapped around in ArtLeft and ArtRight.
    /// </summary>
    private int currentArtsPage;
    /// <summary>
    /// Page count, ceil(entries / 4), set by ArtsButtonsGenerate; it stays 0 until that runs.
    /// </summary>
    private int artsPageNumber;
    /// <summary>
    /// First pager indicator; pagerGenerate lights it directly after turning all indicators off.
    /// </summary>
    public GameObject artPager0;
    public GameObject artPager1;
    public GameObject artPager2;
    public GameObject artPager3;
    public GameObject artPager4;
    /// <summary>
    /// ArtTitleEnable is shown for entries picked from the list, ArtTitleNow for the current own or
    /// enemy art.
    /// </summary>
    public GameObject ArtTitleEnable;
    public GameObject ArtTitleNow;

    public GameObject ArtListButtons;

    /// <summary>
    /// Source of ContextData JSON ("lhs"/"rhs"), of icon loading and of ArtActionReceiver; resolved
    /// in Start.
    /// </summary>
    private JsonHolder connector;

    /// <summary>
    /// Component on the popup that keeps the selected entry's id and name until ArtStart sends the
    /// id.
    /// </summary>
    public ArtParamHolder ArtParam;
    public GameObject ArtPopUp;
    /// <summary>
    /// DesRange and Time rows are shown for list entries; DesRange2, plus Initiator for the own
    /// current art, replace them for live arts.
    /// </summary>
    public GameObject ArtDesRangeObject;
    public GameObject ArtDesRange2Object;
    public GameObject ArtTimeObject;
    public GameObject ArtInitiatorObject;

    /// <summary>
    /// Status text set by the enemy popups; while not empty it replaces the default label in
    /// ArtBtnPre and ArtBtnEnableNow.
    /// </summary>
    private string artLabel;

    /// <summary>
    /// Stays true until the buttons have been built, so repeated opens do not clone them again.
    /// </summary>
    private bool artPrepare;

    // timer-related
    public GameObject ArtTimerLeft;
    /// <summary>
    /// Whether this label is active serves as the phase flag in ArtTimerManager, so colors change
    /// only on a phase switch.
    /// </summary>
    public GameObject ArtActivateLabel;
    public GameObject ArtLimitLabel;
    public GameObject ArtLeadtimeText;
    public GameObject ArtLimittimeText;
    public GameObject ArtTimeLabel;

    private Boomlagoon.JSON.JSONObject lhs_art;
    private Boomlagoon.JSON.JSONObject rhs_art;

    private static UnityEngine.Events.UnityAction ase;

    public Text ArtUsedText;

    /// <summary>
    /// Chooses the ArtsPush branch: current-art popup when true, button list when false.
    /// </summary>
    private bool isArtNow;

    // Use this for initialization
    void Start()
    {
        artLabel = string.Empty;
        this.lhs_art = null;
        this.rhs_art = null;
        ArtParam = ArtPopUp.GetComponent<ArtParamHolder>();

        this.artPrepare = true;

        this.currentArtsPage = 1;

        this.uiObjects = GetComponent<UIBtnObjects>();

        // GameObject.Find matches by name, so the scene must hold an active JsonDataHolder with a
        // JsonHolder component.
        this.connector = GameObject.Find("JsonDataHolder").GetComponent<JsonHolder>();

        // The enemy "on" badge button opens the active-phase popup and the "ready" button the
        // preparation popup, both built from rhs.art.
        this.uiObjects.EnemyArtOnBtn.onClick.AddListener(this.ArtsDischarging);
        this.uiObjects.EnemyArtReadyBtn.onClick.AddListener(this.ArtsCharging);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Set from outside this class; ArtsPush reads the backing field to choose its branch.
    /// </summary>
    public bool IsArtNow
    {
        get
        {
            return this.isArtNow;
        }
        set
        {
            this.isArtNow = value;
        }
    }

    /// <summary>
    /// Arts Button is pushed
    /// </summary>
    public void ArtsPush()
    {
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));

        var fieldBtnObj = this.uiObjects.MiddleBtns;
        var fieldBtnObjCG = this.uiObjects.MiddleBtns.GetComponent<CanvasGroup>();

        if (this.isArtNow)
        {
            this.ArtActivating();
        }
        else
        {
            // Hides and locks the middle buttons while the list is open; ArtListCloseExe sets
            // alpha and interactable back.
            fieldBtnObjCG.alpha = 0;
            fieldBtnObjCG.interactable = false;

            this.ArtListButtons.SetActive(true);

            // The buttons are built on the first open only; later opens reuse the clones.
            if (this.artPrepare)
            {
                this.ArtsButtonsGenerate();
                this.artPrepare = false;
            }
            // Rebuilt on every open, which turns all indicators off again and lights the first
            // one.
            this.pagerGenerate(this.artsPageNumber);
            this.uiObjects.ArtListClose.SetActive(true);
            this.OpenArtList();
        }
    }

    public void OpenArtList()
    {
        this.ArtsListWrapper.SetActive(true);
    }

    /// <summary>
    /// Fills the popup from ContextData lhs.art, the own art already in progress, so no start
    /// button is offered.
    /// </summary>
    private void ArtActivating()
    {
        var data = this.connector.ContextData;
        Boomlagoon.JSON.JSONObject lhs = data.GetObject("lhs").GetObject("art");
        GameObject ArtIcon;

        // Both values are millisecond timestamps; they are divided by 1000 below to compare with
        // unixNow in seconds.
        long activateTime = (long) lhs.GetNumber("activate_time");
        long limitTime = (long) lhs.GetNumber("limit_time");
        DateTime now = Timecop.UtcNow;
        // Whole seconds elapsed since uiObjects.EpochStart.
        long unixNow = (long)(now - this.uiObjects.EpochStart).TotalSeconds;

        this.ArtTitleEnable.SetActive(false);
        this.ArtTitleNow.SetActive(true);

        // Seconds until activation, or until the limit once activation has passed; e.g.
        // activate_time 5,060,000 ms and unixNow 5,000 give 5,060 - 5,000 = 60.
        long restTime = activateTime / 1000 - unixNow;
        if (restTime < 0)
        {
            restTime = limitTime / 1000 - unixNow;
        }

        this.uiObjects.ArtStartBtn.gameObject.SetActive(false);
        this.ArtPopUp.SetActive(true);
        this.ButtonOffInArt();

        // GameObject.Find skips inactive objects, so the icon and the text objects below can only
        // be found after the popup was activated above.
        ArtIcon = GameObject.Find("ArtIcon");

        GameObject.Find ("ArtTitleBarText").gameObject.GetComponent<Text> ().text = lhs.GetString("art_name");
        GameObject.Find ("ArtDesText").gameObject.GetComponent<Text> ().text = StringUtil.StripJsonMetaChars(lhs.GetString ("art_effect"));

        this.ArtDesRangeObject.gameObject.SetActive (false);
        this.ArtTimeObject.gameObject.SetActive (false);
        this.ArtDesRange2Object.gameObject.SetActive (true);
        this.ArtInitiatorObject.gameObject.SetActive (true);
        GameObject.Find ("ArtRangeText2").gameObject.GetComponent<Text> ().text = lhs.GetString ("art_range");
        GameObject.Find ("ArtInitiatorName").gameObject.GetComponent<Text> ().text = lhs.GetString ("initiator_name");

        // The icon is loaded by the connector from the art_img value of lhs.art.
        this.connector.GetArtIcon (ArtIcon, lhs.GetString ("art_img"));
    }



    /// <summary>
    /// Arranges the buttons four per page in a two-by-two grid, pushing each page 640 units to the
    /// right; e.g. i = 5 gives i % 4 = 1, the second slot (362, 39), and i / 4 = 1, so x = 362 +
    /// 640 = 1002.
    /// </summary>
    public void ArtsButtonsGenerate()
    {
        var firstBtn = new Vector3 (10, 39, 0);
        var secondBtn = new Vector3 (362, 39, 0);
        var thirdBtn = new Vector3 (10, -37, 0);
        var forthBtn = new Vector3 (362, -37, 0);

        var pos = new Vector3 (10, 39, 0);

        // Dividing by 4f keeps the fraction so the ceiling counts a partial page; 9 entries give
        // ceil(2.25) = 3 pages, and 0 entries give 0.
        this.artsPageNumber = Mathf.CeilToInt (this.uiObjects.MainInstance.artsData.Count / 4f);

        this.ArtBtns = new Button[this.uiObjects.MainInstance.artsData.Count];
        for (int i = 0; i < this.uiObjects.MainInstance.artsData.Count; i++)
        {
            switch (i % 4)
            {
                case 0:
                    pos = firstBtn;
                    break;

                case 1:
                    pos = secondBtn;
                    break;

                case 2:
                    pos = thirdBtn;
                    break;
                case 3:
                    pos = forthBtn;
                    break;

                default:
                    pos = firstBtn;
                    break;
            }
            pos.x += (i / 4) * 640f;
            ArtData tmp;
            tmp = this.uiObjects.MainInstance.artsData[i];
            GameObject btn_clone = GameObject.Instantiate(ArtBtn) as GameObject;
            // Parented first, so the scale and position set next are in the wrapper's local space.
            btn_clone.transform.parent = ArtsListWrapper.transform;
            btn_clone.transform.localScale = new Vector3(1, 1, 1);
			btn_clone.transform.localPosition = pos;

            ArtParam param = btn_clone.GetComponent<ArtParam>();
            param.ArtName = tmp.ArtName;
			param.ArtMstId = tmp.ArtId;
            param.IsGuildAlreadyUsed = tmp.IsGuildAlreadyUsed;
            param.ArtDescription = tmp.ArtEffect;
            param.ArtRange = tmp.ArtRange;
            param.ArtImg = tmp.ArtImg;
            // Lead time and duration are stored as int; ArtSelector treats the lead time as
            // milliseconds.
            param.ArtLeadTime = (int) tmp.LeadTime;
            param.ArtDuration = (int) tmp.Duration;

            var btn_textObj = btn_clone.transform.FindChild("ArtNameText").gameObject;
            var btn_text = btn_textObj.GetComponent<Text>();
            
            this.ArtBtns[i] =  btn_clone.GetComponent<Button>();
            btn_text.text = param.ArtName;

            var btn_text_shrinker = btn_textObj.GetComponent<TextShrinker>();
            // Fit is called after the name is written so the shrinker measures the final text.
            btn_text_shrinker.Fit();

            // btn_clone is declared inside the loop, so each closure keeps its own clone and
            // clicks pass the matching ArtParam.
            this.ArtBtns[i].onClick.AddListener(()=>ArtSelector(btn_clone));
        }
    }

    private void artDelegate(GameObject artButtonObj, Button btn)
    {
        btn.onClick.AddListener(() => {
            Debug.Log("ppppp");
        });
    }

    /// <summary>
    /// Art Button is Touched
    /// </summary>
    /// <param name="artButton">Art Button</param>
    private void ArtSelector(GameObject artButton)
    {
        // A null name ends the method after only the title objects have been toggled.
        ArtParam param = artButton.GetComponent<ArtParam> ();

        this.ArtTitleEnable.SetActive(true);
        this.ArtTitleNow.SetActive(false);
		if (param.ArtName == null) {
			Debug.Log ("Art name is null");
			return;
		}
		
		Debug.Log ("Art selector");
        // Copied onto the popup's ArtParam, so ArtStart sends the id of the entry clicked last.
        this.ArtParam.ArtMstId = param.ArtMstId;
        this.ArtParam.ArtName = param.ArtName;
        this.ArtPopUp.SetActive(true);
        this.ButtonOffInArt();

        var ArtIcon = GameObject.Find("ArtIcon");

        GameObject.Find ("ArtTitleBarText").gameObject.GetComponent<Text> ().text = param.ArtName;
        GameObject.Find ("ArtDesText").gameObject.GetComponent<Text> ().text = param.ArtDescription;

        this.ArtDesRangeObject.gameObject.SetActive (true);
        this.ArtTimeObject.gameObject.SetActive (true);
        this.ArtDesRange2Object.gameObject.SetActive (false);
        this.ArtInitiatorObject.gameObject.SetActive (false);
        GameObject.Find ("ArtRangeText").gameObject.GetComponent<Text> ().text = param.ArtRange;
        // Lead time goes from milliseconds to whole seconds before formatting; 90,000 becomes 90.
        GameObject.Find ("ArtDesLeadTimeText").gameObject.GetComponent<Text> ().text = this.uiObjects.FormatTime ((int)param.ArtLeadTime / 1000);

        this.connector.GetArtIcon (ArtIcon, param.ArtImg);

        // An entry already used by the guild shows the used text and no start button.
        if (param.IsGuildAlreadyUsed)
        {
            this.ArtUsedText.gameObject.SetActive(true);
            this.uiObjects.ArtStartBtn.gameObject.SetActive(false);
        }
        else
        {
            this.ArtUsedText.gameObject.SetActive(false);
            this.uiObjects.ArtStartBtn.gameObject.SetActive(true);
        }
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
    }

    public void ButtonOnInArt() {
        this.uiObjects.GreyOutObject.SetActive(false);
    }

    public void ButtonOffInArt() {
        this.uiObjects.GreyOutObject.SetActive(true);
    }

    /// <summary>
    /// Moves the list one page back; the target is computed from the page before the decrement: x =
    /// 640 + (1 - page) * 640, so leaving page 3 gives -640, the position of page 2.
    /// </summary>
    public void ArtLeft()
    {
        Vector3 destination = new Vector3(640.0f,0,0);
        destination.x = destination.x + ((1-currentArtsPage) * 640f);
        destination.y = 0f;
        destination.z = 0f;

        Debug.Log("Right art button pressed");
        currentArtsPage--;

        // Going back from page 1 wraps to the last page at -640 * (pages - 1); 3 pages give -1280.
        if (currentArtsPage < 1)
        {
            currentArtsPage = artsPageNumber;
            destination.x = -640 * (artsPageNumber-1);
            destination.y = 0;
            destination.z = 0;
        }

        this.artPagerBlink(currentArtsPage);

        iTween.MoveTo(ArtsListWrapper, iTween.Hash(
            "position", destination,
            "islocal", true,
            "time", 1
        ));
    }

    /// <summary>
    /// Moves the list one page on: x = -640 + (1 - page) * 640 = -640 * page, so leaving page 2
    /// gives -1280, the position of page 3.
    /// </summary>
    public void ArtRight()
    {
        Vector3 destination = new Vector3(-640.0f,0,0);
        destination.x = destination.x + ((1-currentArtsPage) * 640f);
        destination.y = 0f;
        destination.z = 0f;

        Debug.Log("Left art button pressed");
        currentArtsPage++;

        // Going on from the last page wraps to page 1 at x = 0.
        if (currentArtsPage > artsPageNumber)
        {
            currentArtsPage = 1;

            destination.x = 0;
            destination.y = 0;
            destination.z = 0;
        }

        artPagerBlink(currentArtsPage);

        iTween.MoveTo(ArtsListWrapper, iTween.Hash(
            "position", destination,
            "islocal", true,
            "time", 1
        ));
    }

    /// <summary>
    /// Turns every indicator off, then lights the one for the 1-based page passed in, at child
    /// index current_num - 1; each ArtPager_i child needs PagerOn_i and PagerOff_i children.
    /// </summary>
    private void artPagerBlink(int current_num)
    {
        GameObject artPagerWrapper = GameObject.Find("ArtPagerWrapper");

        for (int i = 0;i < artsPageNumber;i++) {
            artPagerWrapper.transform.FindChild("ArtPager_" + i.ToString()).transform.Find("PagerOn_" + i.ToString()).gameObject.SetActive(false);
            artPagerWrapper.transform.FindChild("ArtPager_" + i.ToString()).transform.Find("PagerOff_" + i.ToString()).gameObject.SetActive(true);
        }
        artPagerWrapper.transform.FindChild("ArtPager_" + (current_num - 1).ToString()).transform.Find("PagerOn_" + (current_num - 1).ToString()).gameObject.SetActive(true);
        artPagerWrapper.transform.FindChild("ArtPager_" + (current_num - 1).ToString()).transform.Find("PagerOff_" + (current_num - 1).ToString()).gameObject.SetActive(false);
    }

    /// <summary>
    /// Handles up to five indicators: hides the unused ones from index 4 downward, turns the used
    /// ones off, centres the wrapper for the count and lights indicator 0. E.g. 3 pages hide
    /// ArtPager_4 and ArtPager_3 and place the wrapper at x = 63.
    /// </summary>
    private void pagerGenerate(int number)
    {
        int number_on = number;
        int number_down = 5 - number_on;
        
        GameObject artPagerWrapper = GameObject.Find("ArtPagerWrapper");

        // With more than five pages number_down is negative, so nothing is hidden, and no case
        // below matches, so the wrapper keeps its position.
        for(int i = 0;i < number_down;i++) {
            artPagerWrapper.transform.FindChild("ArtPager_" + (4 - i).ToString()).gameObject.SetActive(false);
        }

        for(int i = 0;i < number_on;i++) {
            artPagerWrapper.transform.FindChild("ArtPager_" + i.ToString()).transform.Find("PagerOn_" + i.ToString()).gameObject.SetActive(false);
            artPagerWrapper.transform.FindChild("ArtPager_" + i.ToString()).transform.Find("PagerOff_" + i.ToString()).gameObject.SetActive(true);
        }
        Debug.Log(number);
        switch (number_on)
        {
            case 1:
                artPagerWrapper.transform.localPosition = new Vector3(93,-80,0);
                break;
            case 2:
                artPagerWrapper.transform.localPosition = new Vector3(79,-80,0);
                break;
            case 3:
                artPagerWrapper.transform.localPosition = new Vector3(63,-80,0);
                break;
            case 4:
                artPagerWrapper.transform.localPosition = new Vector3(47,-80,0);
                break;
            case 5:
                artPagerWrapper.transform.localPosition = new Vector3(30,-80,0);
                break;
        }
        artPager0.transform.Find("PagerOn_0").gameObject.SetActive(true);
        artPager0.transform.Find("PagerOff_0").gameObject.SetActive(false);
    }

    /// <summary>
    /// Push Close Art List
    /// </summary>
    public void ArtListClosePush()
    {
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_POPUP_01"));
        this.ArtListCloseExe();
    }

    /// <summary>
    /// Undoes the list-opening steps of ArtsPush: hides the list, its buttons and close control,
    /// and unlocks the middle buttons.
    /// </summary>
    public void ArtListCloseExe()
    {
        this.ArtListButtons.SetActive(false);
        var fieldBtnObj = this.uiObjects.MiddleBtns;
        var fieldBtnObjCG = this.uiObjects.MiddleBtns.GetComponent<CanvasGroup>();
        this.uiObjects.ArtListClose.SetActive(false);
        this.ArtsListWrapper.SetActive(false);
        fieldBtnObjCG.alpha = 1;
        fieldBtnObjCG.interactable = true;
    }
    
    /// <summary>
    /// Push Close Art Popup
    /// </summary>
    public void ArtPopUpClosePush()
    {
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_POPUP_01"));
        this.ArtPopUpClose();
    }

    /// <summary>
    /// Each Find is null-checked because GameObject.Find returns null for missing or inactive
    /// objects.
    /// </summary>
    public void ArtPopUpClose()
    {
        var artDes = GameObject.Find ("ArtDesText");
        Vector3 artDesPos;

        if(artDes != null)
        {
            artDesPos = artDes.GetComponent<Transform>().localPosition;
        }

        var artTBG = GameObject.Find ("ArtTitleBgNowActivate/BgSindex");
        if (artTBG != null) {
            // Sets the title background back to 100 wide; the enemy popups widen it to 180.
            artTBG.GetComponent<RectTransform> ().sizeDelta = new Vector2 (100f, 36f);
        }
	
        var artTBGLabel = GameObject.Find ("ArtTitleBgNowActivate/SindexLabel");
        if (artTBGLabel != null) {
            // Clearing artLabel lets ArtBtnPre and ArtBtnEnableNow show their default text again.
            artTBGLabel.GetComponent<Text> ().text = artLabel = string.Empty;
        }

        this.ArtPopUp.SetActive(false);
        this.ButtonOnInArt();
    }

    /// <summary>
    /// Sends the id ArtSelector stored on the popup's ArtParam, then closes the popup and the list.
    /// </summary>
    public void ArtStart()
    {
        Debug.Log(this.ArtParam.ArtMstId);
        this.connector.ArtActionReceiver(this.ArtParam.ArtMstId);
        this.ArtPopUp.SetActive(false);
        this.ButtonOnInArt();
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));

        this.ArtListCloseExe();
    }

    //From here, timer-related staffs
    public void ArtTimerManager()
    {
        Boomlagoon.JSON.JSONObject lhs = this.connector.ContextData.GetObject("lhs").GetObject("art");
        
        // An empty lhs.art hides the timer and both phase labels and stops here.
        if (lhs.values.Count == 0) // lhs is empty, that is, there is no art
        {
            if (this.ArtTimerLeft.activeSelf)
            { 
                this.ArtTimerLeft.SetActive(false);
                this.ArtActivateLabel.SetActive(false);
                this.ArtLimitLabel.SetActive(false);
            }
            return;
        }

        if (!this.ArtTimerLeft.activeSelf) {
            this.ArtTimerLeft.SetActive(true);
        }

        DateTime now = Timecop.UtcNow;
        long unixNow = (long)(now - this.uiObjects.EpochStart).TotalSeconds; //now

        // The cast to long comes before the integer division, so 5,000,999 ms becomes 5,000 s.
        long activateTime = (long) lhs.GetNumber("activate_time") / 1000; //unix time stamp
        long limitTime = (long) lhs.GetNumber("limit_time") / 1000; //unix time stamp

        // Both times ahead: preparation phase, counting down to activation.
        if ((activateTime - unixNow) > 0 && (limitTime - unixNow) > 0) { // activate
            this.activateText();
            if (!this.ArtActivateLabel.activeSelf) {
                this.ArtActivateLabel.SetActive(true);
                this.ArtTimeLabel.GetComponent<UiEffect.GradientColor>().colorTop = new Color(1.0f, 0, 0);
                this.ArtTimeLabel.GetComponent<UiEffect.GradientColor>().colorBottom = new Color(0.705f, 0, 0);
                this.ArtTimeLabel.GetComponent<Shadow>().effectColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                this.ArtTimeLabel.GetComponent<Outline>().effectColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
            }
            if (this.ArtLimitLabel.activeSelf) {
                this.ArtLimitLabel.SetActive(false);
            }
            this.ArtBtnPre();
            this.activateTimeCount(activateTime - unixNow);
        } 
        else if ((activateTime - unixNow) < 0 && (limitTime - unixNow) > 0) { // now
            this.limitText();
            if (this.ArtActivateLabel.activeSelf) {
                this.ArtActivateLabel.SetActive(false);
            }
            if (!this.ArtLimitLabel.activeSelf) { // if not limit mode
                Debug.Log("change_color");
                this.ArtLimitLabel.SetActive(true);
                this.ArtTimeLabel.GetComponent<UiEffect.GradientColor>().colorTop = new Color(1.0f, 0.96f, 0.552f);
                this.ArtTimeLabel.GetComponent<UiEffect.GradientColor>().colorBottom = new Color(1.0f, 0.68f, 0f);
                this.ArtTimeLabel.GetComponent<Shadow>().effectColor = new Color(0, 0, 0, 1.0f);
                this.ArtTimeLabel.GetComponent<Outline>().effectColor = new Color(0, 0, 0, 0.5f);
            }
            this.ArtBtnEnableNow();
            this.limitTimeCount(limitTime - unixNow);
        } 
    }

    private void activateText()
    {
        this.ArtLeadtimeText.SetActive(true);
        this.ArtLimittimeText.SetActive(false);
    }

    private void activateTimeCount(long time)
    {
        var label = this.ArtTimeLabel.GetComponent<Text>();
        // Seconds are cast to int before formatting.
        label.text = this.uiObjects.FormatTime((int)time);
    }

    private void limitTimeCount(long time) 
    {
        var label = this.ArtTimeLabel.GetComponent<Text>();
        label.text = this.uiObjects.FormatTime((int)time);
    }

    private void limitText()
    {
        this.ArtLeadtimeText.SetActive(false);
        this.ArtLimittimeText.SetActive(true);
    }

    /// <summary>
    /// Sets the preparation badges on all three button groups, hides the start buttons and clears
    /// the disabled flag so ArtBtnDisable runs again next time.
    /// </summary>
    public void ArtBtnPre()
    {
        this.uiObjects.FrontArtBtnGroup.BtnEnable(true);
        this.uiObjects.RearArtBtnGroup.BtnEnable(true);
        this.uiObjects.RearArtSiegeBtnGroup.BtnEnable(true);
        this.uiObjects.FrontArtNowBadge.SetActive(false);
        this.uiObjects.FrontArtPreBadge.SetActive(true);
        this.uiObjects.FrontArtCanBadge.SetActive(false);
        this.uiObjects.RearArtNowBadge.SetActive(false);
        this.uiObjects.RearArtPreBadge.SetActive(true);
        this.uiObjects.RearArtCanBadge.SetActive(false);
        this.uiObjects.RearSiegeArtNowBadge.SetActive(false);
        this.uiObjects.RearSiegeArtCanBadge.SetActive(false);
        this.uiObjects.RearSiegeArtPreBadge.SetActive(true);
        this.ArtTitleEnable.SetActive(false);
        this.ArtTitleNow.SetActive(true);

        this.uiObjects.ArtStartBtnGroup.BtnHide();
        this.uiObjects.IsArtBtnDisabled = false;
        var ArtTBGLabel = GameObject.Find("ArtTitleBgNowActivate/SindexLabel");
        if (ArtTBGLabel != null)
        {
            // A non-empty artLabel from an enemy popup takes priority over the fixed label text.
            if (this.artLabel.Equals(string.Empty))
            {
                ArtTBGLabel.GetComponent<Text>().text = "準備中";
            }
            else
            {
                ArtTBGLabel.GetComponent<Text>().text = this.artLabel;
            }
        }
    }

    /// <summary>
    /// Same as ArtBtnPre but sets the active-phase badges and its own fixed label text.
    /// </summary>
    public void ArtBtnEnableNow()
    {
        this.uiObjects.FrontArtBtnGroup.BtnEnable(true);
        this.uiObjects.RearArtBtnGroup.BtnEnable(true);
        this.uiObjects.RearArtSiegeBtnGroup.BtnEnable(true);
        this.uiObjects.FrontArtNowBadge.SetActive(true);
        this.uiObjects.FrontArtCanBadge.SetActive(false);
        this.uiObjects.FrontArtPreBadge.SetActive(false);
        this.uiObjects.RearArtNowBadge.SetActive(true);
        this.uiObjects.RearArtCanBadge.SetActive(false);
        this.uiObjects.RearArtPreBadge.SetActive(false);
        this.uiObjects.RearSiegeArtNowBadge.SetActive(true);
        this.uiObjects.RearSiegeArtCanBadge.SetActive(false);
        this.uiObjects.RearSiegeArtPreBadge.SetActive(false);

        this.uiObjects.ArtStartBtnGroup.BtnHide();
        this.uiObjects.IsArtBtnDisabled = false;
        var ArtTBGLabel = GameObject.Find ("ArtTitleBgNowActivate/SindexLabel");
        if (ArtTBGLabel != null) {
            if (this.artLabel.Equals (string.Empty)) {
                ArtTBGLabel.GetComponent<Text> ().text = "発動中";
            } else {
                ArtTBGLabel.GetComponent<Text> ().text = this.artLabel;
            }
        }
    }

    /// <summary>
    /// Sets the available badges and shows the start buttons; it does not touch the title label.
    /// </summary>
    public void ArtBtnEnable()
    {
        this.uiObjects.FrontArtBtnGroup.BtnEnable(true);
        this.uiObjects.RearArtBtnGroup.BtnEnable(true);
        this.uiObjects.RearArtSiegeBtnGroup.BtnEnable(true);
        this.uiObjects.FrontArtNowBadge.SetActive(false);
        this.uiObjects.FrontArtPreBadge.SetActive(false);
        this.uiObjects.FrontArtCanBadge.SetActive(true);
        this.uiObjects.RearArtNowBadge.SetActive(false);
        this.uiObjects.RearArtPreBadge.SetActive(false);
        this.uiObjects.RearArtCanBadge.SetActive(true);
        this.uiObjects.RearSiegeArtNowBadge.SetActive(false);
        this.uiObjects.RearSiegeArtCanBadge.SetActive(true);
        this.uiObjects.RearSiegeArtPreBadge.SetActive(false);

        this.uiObjects.ArtStartBtnGroup.BtnShow();
        this.uiObjects.IsArtBtnDisabled = false;
    }

    public void ArtBtnDisable()
    {
        // IsArtBtnDisabled makes repeat calls do nothing; the three enabling methods reset it.
        if (this.uiObjects.IsArtBtnDisabled)
        {
            return;
        }

        this.uiObjects.FrontArtBtnGroup.BtnDisable(true);
        this.uiObjects.RearArtBtnGroup.BtnDisable(true);
        this.uiObjects.RearArtSiegeBtnGroup.BtnDisable(true);
        this.uiObjects.FrontArtNowBadge.SetActive(false);
        this.uiObjects.FrontArtCanBadge.SetActive(false);
        this.uiObjects.FrontArtPreBadge.SetActive(false);
        this.uiObjects.RearArtNowBadge.SetActive(false);
        this.uiObjects.RearArtCanBadge.SetActive(false);
        this.uiObjects.RearArtPreBadge.SetActive(false);
        this.uiObjects.RearSiegeArtNowBadge.SetActive(false);
        this.uiObjects.RearSiegeArtCanBadge.SetActive(false);
        this.uiObjects.RearSiegeArtPreBadge.SetActive(false);

        this.uiObjects.IsArtBtnDisabled = true;
    }

    /// <summary>
    /// Shows the enemy art from ContextData rhs.art in active-phase form; a missing rhs or art ends
    /// the method before any UI changes.
    /// </summary>
    private void ArtsDischarging()
    {
        var data = this.connector.ContextData;
        Boomlagoon.JSON.JSONObject rhs = data.GetObject ("rhs");

        if (rhs == null) {
            return;
        }

        rhs = rhs.GetObject ("art");
        if (rhs == null) {
            return;
        }

        var artImg = rhs.GetString ("art_img");
        var artName = rhs.GetString ("art_name");
        var artEffect = StringUtil.StripJsonMetaChars(rhs.GetString ("art_effect"));
        var artRange = rhs.GetString ("art_range");

        this.ArtTitleEnable.SetActive(false);
        this.ArtTitleNow.SetActive(true);

        this.ArtDesRangeObject.gameObject.SetActive (false);
        this.ArtDesRange2Object.gameObject.SetActive (true);
        this.ArtInitiatorObject.gameObject.SetActive (false);
        this.ArtTimeObject.gameObject.SetActive (false);
        this.uiObjects.ArtStartBtn.gameObject.SetActive(false);
        this.ArtPopUp.SetActive(true);
        this.ButtonOffInArt();

        this.connector.GetArtIcon(GameObject.Find("ArtIcon"), artImg);

        Vector3 artTBPos = GameObject.Find("ArtTitleBarText").GetComponent<Transform>().localPosition;
        // The title moves to x = -70 and its background widens to 180 to fit the longer status
        // label; ArtPopUpClose sets the width back to 100.
        GameObject.Find("ArtTitleBarText").GetComponent<Transform>().localPosition = new Vector3(-70,artTBPos.y,artTBPos.z);
        GameObject.Find("ArtTitleBgNowActivate/BgSindex").GetComponent<RectTransform>().sizeDelta = new Vector2(180f,36f);
        // The label is also stored in artLabel so the status methods keep showing it until the
        // popup is closed.
        GameObject.Find ("ArtTitleBgNowActivate/SindexLabel").GetComponent<Text> ().text = artLabel="敵奥義発動中";
        GameObject.Find ("ArtTitleBarText").gameObject.GetComponent<Text> ().text = artName;
        GameObject.Find ("ArtDesText").gameObject.GetComponent<Text> ().text = artEffect;
        GameObject.Find ("ArtRangeText2").gameObject.GetComponent<Text> ().text = artRange;
    }

    /// <summary>
    /// Matches ArtsDischarging step for step but writes the preparation-phase enemy label.
    /// </summary>
    private void ArtsCharging()
    {
        var data = this.connector.ContextData;
        Boomlagoon.JSON.JSONObject rhs = data.GetObject ("rhs");
		if (rhs == null) {
			return;
		}
		
		rhs = rhs.GetObject ("art");
		if (rhs == null) {
			return;
		}

        var artImg = rhs.GetString ("art_img");
        var artName = rhs.GetString ("art_name");
        var artEffect = StringUtil.StripJsonMetaChars(rhs.GetString ("art_effect"));
        var artRange = rhs.GetString ("art_range");

        this.ArtTitleEnable.SetActive(false);
        this.ArtTitleNow.SetActive(true);
        
        this.ArtDesRangeObject.gameObject.SetActive (false);
        this.ArtDesRange2Object.gameObject.SetActive (true);
        this.ArtInitiatorObject.gameObject.SetActive (false);
        this.ArtTimeObject.gameObject.SetActive (false);
        this.uiObjects.ArtStartBtn.gameObject.SetActive (false);
        this.ArtPopUp.SetActive (true);
        this.ButtonOffInArt();

        this.connector.GetArtIcon(GameObject.Find("ArtIcon"), artImg);
        Vector3 artTBPos = GameObject.Find ("ArtTitleBarText").GetComponent<Transform>().localPosition;
        GameObject.Find ("ArtTitleBarText").GetComponent<Transform>().localPosition = new Vector3(-70,artTBPos.y,artTBPos.z);
        GameObject.Find("ArtTitleBgNowActivate/BgSindex").GetComponent<RectTransform>().sizeDelta = new Vector2(180f,36f);
        GameObject.Find ("ArtTitleBgNowActivate/SindexLabel").GetComponent<Text> ().text = artLabel="敵奥義準備中";
        GameObject.Find ("ArtTitleBarText").gameObject.GetComponent<Text> ().text = artName;
        GameObject.Find ("ArtDesText").gameObject.GetComponent<Text> ().text = artEffect;
        GameObject.Find ("ArtRangeText2").gameObject.GetComponent<Text> ().text = artRange;
    }

    public void AllEnemyArtBadgeHide()
    {
        this.uiObjects.EnemyArtOn.SetActive(false);
        this.uiObjects.EnemyArtReady.SetActive(false);
    }

    /// <summary>
    /// The ready and on badges are kept mutually exclusive; AllEnemyArtBadgeHide hides both.
    /// </summary>
    public void EnemyArtReadyShow()
    {
        this.uiObjects.EnemyArtOn.SetActive(false);
        this.uiObjects.EnemyArtReady.SetActive(true);
    }

    public void EnemyArtOnShow()
    {
        this.uiObjects.EnemyArtOn.SetActive(true);
        this.uiObjects.EnemyArtReady.SetActive(false);
    }

    //From here, timer-related staffs
    public void setRightArtsTimer(bool flag, Boomlagoon.JSON.JSONObject art_obj)
    {
        // A false flag leaves the earlier rhs_art in place.
        if (flag) {this.rhs_art = art_obj;}
    }

}
