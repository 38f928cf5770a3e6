/*
 * Runs the battle's card-skill UI. Tapping a card copies its CardParam data into the popup's
 * SkillParamHolder and shows the skill popup over a grey-out. SkillStart checks SP against the
 * card cost, blanks the used card and tells the server through JsonHolder. It then shows the
 * cut-in, charges SP and calls ButtonOnInSkill. ButtonOnInSkill re-enables the screen buttons and
 * starts a coroutine that covers the other cards with a draining fill before re-enabling every
 * card. The remaining handlers open and close the card list and lock the refill buttons for one
 * second per tap. Start caches uiObjects, SkillParam and connector, which every handler needs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Boomlagoon.JSON;

public class SkillAction : MonoBehaviour
{
    /// <summary>
    /// Taken from the same GameObject in Start.
    /// </summary>
    private UIBtnObjects uiObjects;     //UiBtnObjectsからのゲットコンポーネント
    private JsonHolder connector;       // JsonHolderクラスを取得
    public SkillParamHolder SkillParam; //スキルデータクラス
    /// <summary>
    /// Overwritten with the card's attribute on each SkillStart.
    /// </summary>
    public int SkillAttr = 1;           //スキルの属性。デフォルトは1
    public GameObject SkillPopUp;       //スキルポップアップを入力してください
    public GameObject CutinCore;        //カットインのウィンドウを入力してください
    /// <summary>
    /// True while the cover coroutine is waiting. cardEnable checks it so a card listener is not
    /// re-enabled in the middle of a cover.
    /// </summary>
    public bool IsCoveringCard;         //カード使用時のカバー表示中か否か

    /// <summary>
    /// Set by SkillStart before the cover coroutine runs; the coroutine skips this card when
    /// placing covers.
    /// </summary>
    public string UsedCardDataId;       //スキルを使用したカードのデータID
    /// <summary>
    /// Handle to the running cover coroutine, so a new ButtonOnInSkill can stop the previous one
    /// first.
    /// </summary>
    private IEnumerator coroutinCardButtonOn;   //カードボタン復帰用のコルーチン

    void Start ()
    {
        uiObjects = GetComponent<UIBtnObjects>();                               //UIBtnObjects取得
        // Replaces any inspector value with the holder found on the popup.
        SkillParam = SkillPopUp.GetComponent<SkillParamHolder>();               //ポップアップデータ取得
        connector = GameObject.Find("JsonDataHolder").GetComponent<JsonHolder>();   //JsonHolderクラスの取得
    }
    
    void Update ()
    {
    }

    /// <summary>
    /// カードを拡大してスキルの説明を出す
    /// </summary>
    /// <param name="card"></param>
    public void CardSelector(GameObject card)
    {
        Debug.Log("push");
        CardParam cardParam = card.GetComponent<CardParam>();  
        // A card with no CardMstId is ignored.
        if (cardParam.CardMstId == null) return;

        // カードが使えない状態でカード一覧を開いていたら何もしない
        if (!card.transform.FindChild("CardFrame").gameObject.GetComponent<Image>().enabled)
        {
            return;
        }

        //変数宣言
        GameObject skillIcon;       //アイコン格納用の箱を宣言

        //効果音
        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));

        // Only when the siege data's SiegeMode equals 2 are the skill start buttons disabled.
        if(uiObjects.G_SetSiegeData.SiegeParam.SiegeMode == 2)
        {
            uiObjects.SkillStartBtnGroup.BtnDisable();  // 計略系ボタンを非活性に
        }

        // リスト表示
        uiObjects.OverUICanvas.SetActive(true);
        // The popup is activated before the GameObject.Find calls below, because Find only returns
        // active objects.
        SkillPopUp.SetActive(true);     //スキルポップアップを開く
        ButtonOffInSkill();             //各ボタンの非活性化
        skillIcon = GameObject.Find("SkillIcon");   //カードアイコンを格納

        //格納
        SkillParam.SkillMstId = cardParam.CardMstId;
        SkillParam.SkillDataId = cardParam.CardDataId;
        SkillParam.Attribute = cardParam.Attribute;
        // Category and image number are cast from JSON doubles to int.
        SkillParam.SkillCategory = (int)cardParam.SkillData.GetNumber("skill_category");
        SkillParam.SkillName = cardParam.SkillData.GetString("skill_name");
        // The note is passed through StringUtil.StripJsonMetaChars before it is shown.
        SkillParam.SkillNote = StringUtil.StripJsonMetaChars(cardParam.SkillData.GetString("skill_note"));
        SkillParam.SkillImg = (int)cardParam.SkillData.GetNumber("skill_img");
        SkillParam.SkillRange = cardParam.SkillData.GetString("skill_type_label");
        SkillParam.SkillCost = cardParam.CardCost;

        //代入
        GameObject.Find("SkillDesText").gameObject.GetComponent<Text>().text = SkillParam.SkillNote;
        GameObject.Find("SkillTitleBarText").GetComponent<Text>().text = SkillParam.SkillName;
        GameObject.Find("SkillRangeText").GetComponent<Text>().text = SkillParam.SkillRange;
        // JsonHolder loads the icon using the skill_img number as text.
        connector.GetSkillIcon(skillIcon, SkillParam.SkillImg.ToString());  //アイコンの写真をスキルIDに応じて代入

        Debug.Log(SkillParam.SkillName);

    }

    /// <summary>
    /// カードを使用可能にする。
    /// 処理前提として、カードにボタンと枠があり、枠は外側と内側のキャラアイコンがあります。
    /// </summary>
    /// <param name="card"></param>
    public void cardEnable(GameObject card)
    {
        // カードにイメージが移ったらボタンを使用可能に
        card.GetComponent<Image>().color = Color.white;

        //　カバー中ならボタンを押せない
        if(!IsCoveringCard)
            card.transform.parent.FindChild("CardListener").GetComponent<Button>().interactable = true;

        // カードに枠がついた状態で使用可能になる
        card.transform.parent.FindChild("CardFrame").GetComponent<Image>().color = Color.white;
        // Card, frame and inner icon return to full white. The listener is switched on only when
        // no cover is active.
        card.transform.parent.FindChild("CardFrame").FindChild("Icon").GetComponent<Image>().color = Color.white;
    }

    /// <summary>
    /// カードを使用不可能にする。
    /// 処理前提として、カードにボタンと枠があり、枠は外側と内側のキャラアイコンがあります。
    /// </summary>
    /// <param name="card"></param>
    public void cardDisable(GameObject card)
    {
        // カードに☆がなくなったらボタンを使用不可能にする。
        card.GetComponent<Image>().color = new Color(0.3333333f, 0.3333333f, 0.3333333f, 1f);
        // The card is tinted to about a third of full brightness and its listener is switched off;
        // the frame and icon are tinted darker, to about a fifth.
        card.transform.parent.FindChild("CardListener").GetComponent<Button>().interactable = false;

        //カードに枠がなくなり、使用不可能になる
        card.transform.parent.FindChild("CardFrame").GetComponent<Image>().color = new Color(0.1960784f, 0.1960784f, 0.1960784f, 1f);
        card.transform.parent.FindChild("CardFrame").FindChild("Icon").GetComponent<Image>().color = new Color(0.1960784f, 0.1960784f, 0.1960784f, 1f);
    }

    /// <summary>
    /// スキル発動の準備
    /// </summary>
    public void SkillStart()
    {
        Text cutinName = GameObject.Find("cutin_name_text").GetComponent<Text>();
        // Attribute and cost are read from the popup holder filled by CardSelector.
        int _skilAttr = SkillParam.Attribute;
        int skillSpCost = SkillParam.SkillCost;
        
        SkillAttr = _skilAttr;
        cutinName.text = SkillParam.SkillName;

        // SPがカードコスト以上ならスキル発動とともにカードを使っていいものにする
        if (SkillParam.SkillCost <= uiObjects.MainInstance.Sp)
        {
            // コストを引いたSPより、カードを使ってよくなった状態を保持しておく。
            UsedCardDataId = SkillParam.SkillDataId;

            // 使われたカードにオーバーレイをかける
            for (int i = 0; i < uiObjects.CardDelegateParam.Length; i++)
            {
                // Every card delegate is scanned, and a card matches by CardDataId.
                CardParam tmpCardParam = uiObjects.CardDelegateParam[i].GetComponent<CardParam>(); // 一時的に使うカードパラメータ
                // 一致するカードを探し、カードリストの背景を灰色に
                if (tmpCardParam.CardDataId == SkillParam.SkillDataId)
                {
                    // カードの画像を一時的に背景をグレーにする
                    // カードに画像がないので白い背景を画像として挿入する。
                    GameObject core = uiObjects.CardDelegateParam[i].transform.FindChild("CardCore").gameObject;
                    // The card art is replaced with a sprite built from the whole BlankCard
                    // texture, with a bottom-left pivot and 600 pixels per unit. A new Sprite is
                    // made on each use.
                    Texture2D _tex = uiObjects.MainInstance.BlankCard;
                    Sprite _sprite = Sprite.Create(_tex, new Rect(0f, 0f, _tex.width, _tex.height), new Vector2(0, 0), 600f);
                    core.GetComponent<Image>().sprite = _sprite;

                    // カードの枠を非表示にする。
                    Image frame = uiObjects.CardDelegateParam[i].transform.FindChild("CardFrame").gameObject.GetComponent<Image>();
                    // CardSelector returns early while this frame Image is disabled, so the used
                    // card ignores taps from here on.
                    frame.enabled = false;

                    // カードのフレームの中の味方を非表示にする。
                    GameObject masterIcon = frame.transform.FindChild("Icon").gameObject;
                    masterIcon.GetComponent<Image>().enabled = false;

                    // カードのコストを非表示にする。
                    Text cardCost = uiObjects.CardDelegateParam[i].transform.FindChild("CardCost").gameObject.GetComponent<Text>();
                    // The cost text is blanked and the CardCostSp object is hidden.
                    cardCost.text = string.Empty;
                    uiObjects.CardDelegateParam[i].transform.FindChild("CardCostSp").gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // When SP is short, the method returns with the popup still open and nothing sent to
            // the server.
            return;
        }

        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
        // The server is notified before the cut-in starts and the popup hides.
        connector.SkillActionReceiver(SkillParam.SkillDataId);              // カードスキル発動をサーバに知らせる
        connector.GetSkillCutin(CutinCore, SkillParam.SkillMstId);          // カットインを出す
        SkillPopUp.SetActive(false);                                        // スキルの説明を非表示にしてカットインを出す

        // The card lock lasts connector.skillPopupWaitTime seconds.
        ButtonOnInSkill(connector.skillPopupWaitTime);                      // カードとボタンを使用可能状態にする
        uiObjects.BtnDisable();                                             // GVGボタンを非表示に
        // SP is reduced by the cost captured at the start of this method.
        uiObjects.MainInstance.SPCutBack(skillSpCost);                      // チャージ残りSPを減らす
    }

    /// <summary>
    /// カード表示窓の開放
    /// </summary>
    public void SkillBtnPush()
    {
        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
        uiObjects.SkillListClose.SetActive(true);   // スキルリストクローズのパネルを出す
        CanvasGroup middleBtns = uiObjects.MiddleBtns.GetComponent<CanvasGroup>();   // 真ん中のボタン群  
        // The middle buttons are hidden and made non-interactive until SkillListCloseExe restores
        // them.
        middleBtns.alpha = 0f;                                                       // 見えないように
        middleBtns.interactable = false;                                             // 押せないように

        // カード表示窓をひらく
        OpenCardList();
    }

    /// <summary>
    /// カードリスト表示窓を開く
    /// </summary>
    public void OpenCardList()
    {
        uiObjects.CList.SetActive(true);    //カードリスト解放
    }


    /// <summary>
    /// スキルポップアップをとじる。
    /// </summary>
    public void SkillPopUpClosePush()
    {
        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
        // The sound plays first, and then the popup closes through the shared path.
        SkillPopUpClose();
    }

    /// <summary>
    /// スキルポップアップを閉じる。
    /// </summary>
    public void SkillPopUpClose()
    {
        SkillPopUp.SetActive(false);    //スキルポップアップを閉じる
        // Uses the default wait of 0, so the cover coroutine re-enables the card listeners
        // straight away.
        ButtonOnInSkill();              //各ボタンの活性化   

        // 枠カバーの活性化はスキル使用時だけ
    }

    /// <summary>
    /// カード表示窓を閉じる
    /// </summary>
    public void SkillListClosePush()
    {
        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
        SkillListCloseExe();
    }

    /// <summary>
    /// カードリスト表示窓を閉じる
    /// ポップアップのだーくなーすは、カードリストが閉じた時に処理。
    /// </summary>
    public void SkillListCloseExe()
    {
        //カードの解放を止める
        uiObjects.SkillListClose.SetActive(false);      // スキルリストクローズのパネルを消す
        // Undoes SkillBtnPush: the close panel and card list are hidden and the middle buttons
        // come back.
        uiObjects.CList.SetActive(false);     // カードリスト窓を止める

        CanvasGroup middleBtns = uiObjects.MiddleBtns.GetComponent<CanvasGroup>();   // 真ん中のボタン群  
        middleBtns.alpha = 1f;                                                       // 見えるように
        middleBtns.interactable = true;                                              // 押せるように
    }

    /// <summary>
    /// カードを再取得する
    /// </summary>
    public void CardReget()
    {
        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
        // 1秒で一回しか使えないようにする
        uiObjects.CardRefill.GetComponent<Button>().enabled = false;
        uiObjects.CardRefillHalf.GetComponent<Button>().enabled = false;
        StartCoroutine(restoreCardReget());

        // The refill request is sent after the lock coroutine has started.
        connector.CardRefillCall();               //送信コネクト
    }

    /// <summary>
    /// 一定時間後にカード再取得ボタンを使えるようにする。
    /// </summary>
    private IEnumerator restoreCardReget()
    {
        // WaitForSeconds counts scaled game time.
        yield return new WaitForSeconds(1f);                             //1秒の停止
        uiObjects.CardRefill.GetComponent<Button>().enabled = true;      // 1秒後再び使えるようにする。
        uiObjects.CardRefillHalf.GetComponent<Button>().enabled = true;      // 1秒後再び使えるようにする。
    }




    /// <summary>
    /// 各ボタンを使用可能にし、待機時間後にカードを押せるようにする処理
    /// </summary>
    /// <param name="cardButtonWaitTime">カードをタッチ不可にする時間 [sec]</param>
    public void ButtonOnInSkill(float cardButtonWaitTime = 0f)
    {
        uiObjects.HomeButton.enabled = true;             // サロンボタンを使えるように
        uiObjects.ChatBtn.enabled = true;               // チャットボタンを使えるように
        uiObjects.LogBtn.enabled = true;                // mogbotボタンを使えるように
        uiObjects.OmikujiOnBtn.enabled = true;          // おみくじボタンをつかえるように
        uiObjects.NotifyBtn.enabled = true;               //notifyボタンを使えるように
        uiObjects.ReloadBtn.enabled = true;              //リロードボタンを使えるように
        uiObjects.SkillListCloseBtn.enabled = true;    // スキル詠唱ボタンを使えるように
        uiObjects.PartyGuildNameBtn.enabled = true;    // 11/08ギルド名ボタンを使えるように
        uiObjects.EnemyGuildNameBtn.enabled = true;    // 11/08ギルド名ボタンを使えるように
        // Removes the grey-out that ButtonOffInSkill showed.
        uiObjects.GreyOutObject.SetActive(false);       // 影を消しておく。
        

        // Stops any earlier cover coroutine so two covers never update the same images at once.
        if (coroutinCardButtonOn != null)
            StopCoroutine(coroutinCardButtonOn);

        coroutinCardButtonOn = cardButtonOnAfterWaiting(cardButtonWaitTime);
        StartCoroutine(coroutinCardButtonOn);
    }

    private IEnumerator cardButtonOnAfterWaiting(float waitTime)
    {
        // A wait of 0 or less skips covering and goes straight to unlocking the cards.
        if (waitTime > 0.0f)
        {
            IsCoveringCard = true;
            
            // realtimeSinceStartup is used so the lock runs on real time, whatever the time scale.
            float lockEndTime = Time.realtimeSinceStartup + waitTime;
            
            // カットイン動画を放映中、スキルを発動したカード以外を隠す
            // 6枚目は対象外
            for (int i = 0; i < 5; i++)
            {
                // Only the first five cards get covers. Empty slots and the card just used are
                // skipped.
                CardParam cardParam = uiObjects.CardDelegateParam[i].GetComponent<CardParam>();
                if(string.IsNullOrEmpty(cardParam.CardDataId)) continue;
                if(cardParam.CardDataId == UsedCardDataId) continue;

                uiObjects.CardCovers[i].gameObject.SetActive(true);
            }

            //現在時刻がカード使用可能時刻に達するまで徐々にボタンを隠していく
            while (Time.realtimeSinceStartup <= lockEndTime)
            {
                // The fill drains from 1 to 0 as time passes; with waitTime 3 and 1.5 s left,
                // every cover is set to 0.5.
                float diffTime = lockEndTime - Time.realtimeSinceStartup;
                
                foreach(Image cover in uiObjects.CardCovers)
                {
                	cover.fillAmount = diffTime / waitTime;
                }
                
                // Waits one frame before updating the fill again.
                yield return null;
            }
        }
        
        // Cleared before unlocking so cardEnable can switch listeners on again.
        IsCoveringCard = false;
        
        // 使用可能状態に戻す
        for (int i = 0; i < uiObjects.CardDelegateParam.Length; i++)
        {
            // CardCovers is indexed by the same i as CardDelegateParam, so it needs at least that
            // many entries.
            uiObjects.CardCovers[i].gameObject.SetActive(false);
            // Every card listener is set interactable here, whatever state it had before.
            uiObjects.CardDelegateParam[i].transform.FindChild("CardListener").gameObject.GetComponent<Button>().interactable = true;
        }
    }
    
    /// <summary>
    /// スキル発動前に各ボタンを黒い影幕で隠す処理
    /// </summary>
    public void ButtonOffInSkill()
    {
        // Only shows the grey-out; the individual buttons are left as they are.
        uiObjects.GreyOutObject.SetActive(true);        // カード発動中は影をかぶせる。
    }
}

/// <summary>
/// スキルポップアップの表示項目。
/// </summary>
public class SkillParamHolder : MonoBehaviour
{
    /// <summary>
    /// Filled by CardSelector from the tapped card and read by SkillStart.
    /// </summary>
    string skillMstId;          // カードIDを格納
    string skillDataId;         // カードに紐づくDataIDを格納

    string descripotion;        // 説明文
    int skillCategory;          // スキルのカテゴリ
    int attribute;              // スキルの属性。火水土光闇風
    string skillName;           // カードの名前を格納
    string skillNote;           // カードの説明文を格納
    string skillRange;          // カードの範囲を格納
    int skillImg;               // カードの地尻の画像を格納
    int skillCost;              // カードのコストを格納

    public string SkillMstId { get { return skillMstId; } set { skillMstId = value; } }
    public string SkillDataId { get { return skillDataId; } set { skillDataId = value; } }

    public string Descripotion { get { return descripotion; } set { descripotion = value; } }
    public int SkillCategory { get { return skillCategory; } set { skillCategory = value; } }
    public int Attribute { get { return attribute; } set { attribute = value; } }
    public string SkillName { get { return skillName; } set { skillName = value; } }
    public string SkillNote { get { return skillNote; } set { skillNote = value; } }
    public int SkillImg { get { return skillImg; } set { skillImg = value; } }
    public int SkillCost { get { return skillCost; } set { skillCost = value; } }
    public string SkillRange { get { return skillRange; } set { skillRange = value; } }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
