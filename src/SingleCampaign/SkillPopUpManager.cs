using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using SingleCampaign.Const;
using SingleCampaign;
using Gemini;

namespace SingleCampaign
{
	/// <summary>
	/// The popup fires through delegates handed over by SkillParam, so the slot's own guards still
	/// apply.
	/// </summary>
	public class SkillPopUpManager : MonoBehaviour 
	{
		//スキルのスロット番号
		//skill slot number
		public int SkillSlot;

		//スキルが可能か不可能か
		//skill possible or not possible
		public Func<bool> IsActive;
		//スキルの起動
		//activation of skill
		public Action Activate;
		//スキルの説明
		//explanation of skill
		public Text Description;
		//スキルの名前
		//skill name
		public Text SkillName;
		//スキルの画像
		//skill image
		public Image SkillImage;
		//スキルのスパン
		//skill span
		public Text SkillActionInterval;  // スキル発動間隔 //skill action interval

		// Use this for initialization
		void Start ()
		{
			Button btn = gameObject.transform.FindChild ("ActivateBtn").GetComponent<Button> ();
			btn.onClick.AddListener (SkillActivate);
			Button popClosebtn = gameObject.transform.FindChild ("CloseBtn").GetComponent<Button> ();
			popClosebtn.onClick.AddListener (closePopup);
		}
		
		// Update is called once per frame
		void Update ()
		{
		}
		
		void OnEnable(){
			// Showing this popup hides the skill card popup so the two never overlap.
			NullSafeUtil.SetActive (NullSafeUtil.Find ("Main Camera/UIManager/UICanvas/PopUpCanvas/USkillCardPopUp"), false);
		}

		public void SetupData(Structure.SkillDataInfo info) {

			SkillName.text = info.name;
			Description.text = info.note;
			SkillActionInterval.text = info.action_interval.ToString() + "秒";

		}

		//Skillの起動
		//本当に発動できるかチェック
		//activate skill
		//check could it be activated
		private void SkillActivate() {

			// The check is repeated at click time, because the slot state may have changed while
			// the popup stayed open.
			if (IsActive()) {
				
				SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_tap_001"));
				// The popup is hidden before Activate, because SkillActivate in SkillParam returns
				// early while the popup is active.
				gameObject.SetActive(false);

				Activate();
			}

		}

		//popupを閉じる
		//close the popup
		private void closePopup(){
			
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_PopupCloseAnim"));
			
			gameObject.SetActive(false);

		}

	}
}
