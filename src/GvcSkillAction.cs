/*
 * Runs the skill card UI. CardSelector copies a tapped card's data into the popup's
 * SkillParamHolder and shows the popup. If SP covers the cost, SkillStart blanks the card, sends
 * the skill use and cut-in requests through GvcJsonHolder and deducts SP. Closing the popup or
 * using a skill goes through ButtonOnInSkill, which re-enables the header buttons and runs a
 * single countdown coroutine that covers the other cards and unlocks every card listener when it
 * ends. The remaining methods toggle the card list and throttle card refills.
 */
using Gemini;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Boomlagoon.JSON;



public class GvcSkillAction : MonoBehaviour
{
	private GvcUIBtnObjects uiObjects;
	private GvcJsonHolder connector;
	/// <summary>
	/// Set from the selected card's attribute each time SkillStart runs, even when SP is short.
	/// </summary>
	public int SkillAttr = 1;
	public SkillParamHolder SkillParam;
	public GameObject SkillPopUp;

	public GameObject CutinCore;

	/// <summary>
	/// True while the cover countdown runs. cardEnable then leaves the card listener disabled, so
	/// the countdown decides when cards become tappable.
	/// </summary>
	public bool IsCoveringCard;
	/// <summary>
	/// DataId of the last card used; the countdown leaves that card uncovered.
	/// </summary>
	public string UsedCardDataId;
	/// <summary>
	/// The running countdown, kept so that a new ButtonOnInSkill call can stop it before starting
	/// another.
	/// </summary>
	private IEnumerator coroutinCardButtonOn;

	private void Start()
	{
		uiObjects = GetComponent<GvcUIBtnObjects>();
		// SkillParam is replaced here by the popup's holder, so any inspector value is dropped.
		SkillParam = SkillPopUp.GetComponent<SkillParamHolder>();
		connector = GameObject.Find("JsonDataHolder").GetComponent<GvcJsonHolder>();
	}
	
	private void Update()
	{
	}

	//告知されたカード番号をスキル情報とともに格納
	public void CardSelector(GameObject card)
	{
		Debug.Log("push");
		CardParam getInstance = card.GetComponent<CardParam>();

		//未取得の状態の場合はスキルを選択しても何もしない
		if (getInstance.CardMstId == null) { return; }

		GameObject BodyObject = card.transform.FindChild("CardFrame").gameObject;

		//カラーが設定されていないカードを選択した場合は何もしない
		if (BodyObject.GetComponent<Image>().enabled == false) { return; }

		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));

		// The popup must be active before the GameObject.Find calls below, because Find returns
		// only active objects.
		uiObjects.OverUICanvas.SetActive(true);
		SkillPopUp.SetActive(true);
		ButtonOffInSkill();
		
		//スキルアイコンを指定し送信
		GameObject IconImage = GameObject.Find("SkillIcon");

		SkillParam.SkillMstId = getInstance.CardMstId;
		SkillParam.SkillDataId = getInstance.CardDataId;
		SkillParam.Attribute = getInstance.Attribute;
		SkillParam.SkillCategory = (int)getInstance.SkillData.GetNumber("skill_category");
		SkillParam.SkillName = getInstance.SkillData.GetString("skill_name");
		SkillParam.SkillNote = StringUtil.StripJsonMetaChars(getInstance.SkillData.GetString("skill_note"));
		SkillParam.SkillImg = (int)getInstance.SkillData.GetNumber("skill_img");
		SkillParam.SkillRange = getInstance.SkillData.GetString("skill_type_label");
		SkillParam.SkillCost = getInstance.CardCost;
		
		GameObject.Find("SkillDesText").gameObject.GetComponent<Text>().text = SkillParam.SkillNote;
		GameObject.Find("SkillTitleBarText").GetComponent<Text>().text = SkillParam.SkillName;
		GameObject.Find("SkillRangeText").GetComponent<Text>().text = SkillParam.SkillRange;
		
		connector.GetSkillIcon(IconImage, SkillParam.SkillImg.ToString());
		//設定したアイコンを表示させる。
		
		Debug.Log(SkillParam.SkillName);
	}

	/// <summary>
	/// Expects card's parent to also hold CardListener and CardFrame, the frame having an Icon
	/// child. Restores a white tint on all three images.
	/// </summary>
	public void cardEnable(GameObject card)
	{	//色だけ戻す
		Image img1 = card.GetComponent<Image>();
		img1.color = Color.white;
		if (IsCoveringCard == false)
		{
			card.transform.parent.FindChild("CardListener").GetComponent<Button>().interactable = true;
		}

		Image img2 = card.transform.parent.FindChild("CardFrame").GetComponent<Image>();
		img2.color = Color.white;

		Image img3 = card.transform.parent.FindChild("CardFrame").FindChild("Icon").GetComponent<Image>();
		img3.color = Color.white;
	}
	public void cardDisable(GameObject card)//カード選択時に今使ったカードを非表示にするため
	{
		// About one-third gray for the card and a darker one-fifth gray for the frame and icon;
		// cardEnable resets all three to white.
		Color colorRgb = new Color((float)85 / 255, (float)85 / 255, (float)85 / 255);
		Color colorRgbMax = new Color((float)50 / 255, (float)50 / 255, (float)50 / 255);

		Image img1 = card.GetComponent<Image>();
		img1.color = colorRgb;
		card.transform.parent.FindChild("CardListener").GetComponent<Button>().interactable = false;

		Image img2 = card.transform.parent.FindChild("CardFrame").GetComponent<Image>();
		img2.color = colorRgbMax;

		Image img3 = card.transform.parent.FindChild("CardFrame").FindChild("Icon").GetComponent<Image>();
		img3.color = colorRgbMax;
	}

	//パラメーターを同期するとともに表示させているスキル発動BNGを作動させる。
	public void SkillStart()
	{
		// cutin_name_text is looked up by name, so it must be active when SkillStart runs.
		Text nameText = GameObject.Find("cutin_name_text").GetComponent<Text>();
		int attribute = SkillParam.Attribute;
		int cost = SkillParam.SkillCost;

		// SkillAttr and the cut-in name are set before the SP check, so they change even when the
		// skill is not used.
		SkillAttr = attribute;
		nameText.text = SkillParam.SkillName;
		// The card is blanked, and the skill used, only when SP covers the cost.
		if (SkillParam.SkillCost <= uiObjects.MainInstance.Sp)
		{
			// Set before ButtonOnInSkill runs below, so the countdown leaves this card uncovered.
			UsedCardDataId = SkillParam.SkillDataId;
			for (int i = 0; i < (uiObjects.CardDelegateParam).Length; i++)
			{
				//以前のカードの処理
				CardParam checkCarDP = (uiObjects.CardDelegateParam[i]).GetComponent<CardParam>();
				// Every slot whose DataId matches is blanked. Its disabled CardFrame image then
				// makes CardSelector ignore further taps on it.
				if (checkCarDP.CardDataId == SkillParam.SkillDataId)
				{
					GameObject Cc = uiObjects.CardDelegateParam[i].transform.FindChild("CardCore").gameObject;
					Texture2D Tx = uiObjects.MainInstance.BlankCard;
					// Pivot at the bottom-left corner, 600 pixels per unit.
					Sprite Sp = Sprite.Create(Tx, new Rect(0, 0, Tx.width, Tx.height), new Vector2(0, 0), 600);
					Cc.GetComponent<Image>().sprite = Sp;

					Image Border = uiObjects.CardDelegateParam[i].transform.FindChild("CardFrame").gameObject.GetComponent<Image>();
					Border.enabled = false;

					Image Cost = Border.transform.FindChild("Icon").gameObject.GetComponent<Image>();
					Cost.enabled = false;

					Text CardCostText = uiObjects.CardDelegateParam[i].transform.FindChild("CardCost").gameObject.GetComponent<Text>();
					CardCostText.text = string.Empty;
					// SPアイコン非表示
					uiObjects.CardDelegateParam[i].transform.FindChild("CardCostSp").gameObject.SetActive(false);

				}
			}
		}
		else
		{
			// With SP short, nothing is sent, and the popup, the grey-out and the disabled buttons
			// stay as they are.
			return;
		}

		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		connector.SkillActionReceiver(SkillParam.SkillDataId);
		connector.GetSkillCutin(CutinCore, SkillParam.SkillMstId);
		SkillPopUp.SetActive(false);

		// Starts the cover countdown for skillPopupWaitTime; with 0 or less, the cards are
		// unlocked at once.
		ButtonOnInSkill(connector.skillPopupWaitTime);
		uiObjects.BtnDisable();
		uiObjects.MainInstance.SPCutBack(cost);
	}

	public void SkillBtnPush()//  スキルボード<button>押下時の処理
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		uiObjects.SkillListClose.SetActive(true);

		// The middle buttons are hidden through their CanvasGroup rather than deactivated;
		// SkillListCloseExe restores alpha and interactivity.
		CanvasGroup cg = uiObjects.MiddleBtns.GetComponent<CanvasGroup>();
		cg.alpha = 0f;
		cg.interactable = false;

		OpenCardList();
	}


	public void OpenCardList()
	{
		uiObjects.CList.SetActive(true);

	}

	public void SkillPopUpClosePush()//  スキルポップアップ閉じる<button>押下時の処理
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_POPUP_01"));
		SkillPopUpClose();
	}

	public void SkillPopUpClose()
	{
		SkillPopUp.SetActive(false);
		// Passing 0 unlocks every card at once, with no cover countdown.
		ButtonOnInSkill(0);
	}

	public void SkillListClosePush()
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_POPUP_01"));
		SkillListCloseExe();
	}

	public void SkillListCloseExe()
	{
		uiObjects.SkillListClose.SetActive(false);
		uiObjects.CList.SetActive(false);

		CanvasGroup cg = uiObjects.MiddleBtns.GetComponent<CanvasGroup>();
		cg.alpha = 1f;
		cg.interactable = true;
	}


	//カード引き直し
	public void CardReget()
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		// Both refill buttons stay disabled for one second of scaled time to block repeated taps.
		// They come back without regard to the refill request's outcome.
		uiObjects.CardRefill.GetComponent<Button>().enabled = false;
		uiObjects.CardRefillHalf.GetComponent<Button>().enabled = false;
		StartCoroutine(restoreCardReget());
		connector.CardRefillCall();
	}

	private IEnumerator restoreCardReget()
	{
		yield return new WaitForSeconds(1);
		uiObjects.CardRefill.GetComponent<Button>().enabled = true;
		uiObjects.CardRefillHalf.GetComponent<Button>().enabled = true;
	}


	public void ButtonOnInSkill(float cardButtonWaitTime = 0f)
	{//スキルポップアップを閉じた時にボタンを押せる状態に戻す
		uiObjects.HomeButton.enabled = true;
		uiObjects.ChatBtn.enabled = true;
		uiObjects.LogBtn.enabled = true;
		uiObjects.StatusBtn.enabled = true;
		uiObjects.NotifyBtn.enabled = true;
		uiObjects.ReloadBtn.enabled = true;
		uiObjects.SkillListCloseBtn.enabled = true;
		uiObjects.PartyGuildNameBtn.enabled = true;
		uiObjects.EnemyGuildNameBtn.enabled = true;


		uiObjects.GreyOutObject.SetActive(false);
		// Only one countdown runs at a time: a new call cancels the previous one, which replaces
		// its end time.
		if (coroutinCardButtonOn != null)
		{
			StopCoroutine(coroutinCardButtonOn);
		}
		coroutinCardButtonOn = cardButtonOnAfterWaiting(cardButtonWaitTime);
		StartCoroutine(coroutinCardButtonOn);
	}

	/// <summary>
	/// 使用カード以外のカードにカバーを表示し、指定時間が過ぎたら全カードを押せる状態に戻す
	/// </summary>
	private IEnumerator cardButtonOnAfterWaiting(float waitTime)
	{
		// Counts in real time, unaffected by Time.timeScale. The first five slots get a cover if
		// they hold a card other than the one just used, so CardDelegateParam and CardCovers need
		// at least five entries.
		if (waitTime > 0f)
		{
			IsCoveringCard = true;
			var lockEndTime = Time.realtimeSinceStartup + waitTime;
			for(int i = 0; i < 5; i++) {
				var cardParam = uiObjects.CardDelegateParam[i].GetComponent<CardParam>();
				if(!(String.IsNullOrEmpty(cardParam.CardDataId)) && cardParam.CardDataId != UsedCardDataId)
				{
					uiObjects.CardCovers[i].gameObject.SetActive(true);
				}
			}
			while(Time.realtimeSinceStartup <= lockEndTime)
			{
				var diffTime = lockEndTime - Time.realtimeSinceStartup;
				foreach(var cover in uiObjects.CardCovers)
				{
					// Every cover, shown or not, shrinks linearly from 1 to 0. For example, with
					// waitTime 3 the fill is 0.5 after 1.5 seconds.
					cover.fillAmount = diffTime / waitTime;
				}
				yield return null;
			}
		}
		// Reached at once when waitTime is 0 or less, and otherwise when the countdown ends. It
		// hides every cover and makes every card listener tappable, including those disabled by
		// cardDisable, so CardCovers needs at least as many entries as CardDelegateParam.
		IsCoveringCard = false;
		for (int i = 0; i < uiObjects.CardDelegateParam.Length; i++)
		{
			uiObjects.CardCovers[i].gameObject.SetActive(false);
			uiObjects.CardDelegateParam[i].transform.FindChild("CardListener").gameObject.GetComponent<Button>().interactable = true;
		}
		yield break;
	}

	public void ButtonOffInSkill()
	{//スキルポップアップ表示中は背後をグレーアウトする
		uiObjects.GreyOutObject.SetActive(true);
	}
}
