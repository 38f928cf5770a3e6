using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using SingleCampaign.Const;
using SingleCampaign;
using Gemini;

namespace SingleCampaign {



	/// <summary>
	/// One slot of the skill bar. It tracks a cooldown shown by an Animator, an SP cost check, a
	/// lock from other slots firing, and tap versus long press on Btn.
	/// </summary>
	public class SkillParam :MonoBehaviour {
		
		#region field
		
		public const float WAIT_COOL_TIME_MIN = 5;

		private const float LONG_PRESS_DECISION_TIME = 0.5f;

		public double SkillID;
	    public string SkillImg;
	    public double SP;

	    private double waitTime;

		//skillのアイコンImage
		//icon image of skill
		public GameObject Icon;
		//skillの使用するまでを表す
		//icon of time of skill
		private Animator timer;

		private Button skillBtn;
		
		public int SlotNum;
		
		private BehaviourController behaviour;
		private MainUI mainUI;

		//ボタンを無効化させる
		//Disable the button
		public GameObject Block;
		public GameObject Block2;

		//skillのpopup
		//popup of skill
		public GameObject SkillPopUp;

		//押した時間
		//pressed time
		private float pressTime;
		//押しているかどうか
		//I am treading or not
		private bool isPress;

		public Text SPValue;

		//スキルコストが足りているかどうか
		//have I have enough SP
		public bool CanUse = true;

		//今スキルが使われているか
		//is this skill being used
		public bool IsWaiting = false;

		//時間経過しているか
		//is the time passing
		public bool IsMovingTimer;

		//time または behaviour
		//ボスのwaitがあるかどうか
		//if this skill is waiting for the boss wait
		public bool BossWaiting = false;

	    public GameObject Btn;
		#endregion
		

        /// <summary>
        /// If an action speed state applies to the player, it overrides the stored wait for this
        /// SkillID. Otherwise the value set by the setter is used.
        /// </summary>
        public double WaitTime {
            get
            {
                double actionInterval;
                var actionSpeed = AbnormalStatusManager.Instance.GetStateAction<ActionSpeedStateAction>();
                if (actionSpeed != null && actionSpeed.HasMyStateAction())
                {
                    actionInterval = actionSpeed.GetProcessedMySkillActionInterval(SkillID);
                }
                else
                {
                    actionInterval = waitTime;
                }
                Debug.Log("WaitTime ... " + actionInterval);
                return actionInterval;
            }
            set
            {
                waitTime = value;
            }
        }
		// Use this for initialization
		void Start () {
			timer = GetComponent<Animator>();
			skillBtn = Icon.GetComponent<Button>();
			behaviour = GameObject.Find("GameManager").GetComponent<BehaviourController>();
			mainUI = GameObject.Find("UIManager").GetComponent<MainUI>();
			
			Block = gameObject.transform.FindChild("Block").gameObject;
			Block.SetActive(false);
			
			SkillPopUp.SetActive(false);

            eventSetUp();
        }

		// Update is called once per frame
		void Update () {
			timeCount();

			checkCanUse();
		}

		// スキルを使えるかどうか
        //call skill or not
		public bool IsSkillActive(){
			bool isSkillActive;
			
			if(timer.GetCurrentAnimatorStateInfo(0).IsName("Timer")){
				isSkillActive = false;
			}else{
				isSkillActive = true;
			}
			
			return isSkillActive;
		}

		//Skillを使うのかどうか
		//call skill or not
		public void SkillActivate(){

			#region tickets

			// These guards stop a second fire while the cooldown runs, while the slot is locked by
			// another slot, while the popup is open, while the "Timer" animation plays, or when SP
			// is short.
			if(IsMovingTimer){
				return;
			}

			if(IsWaiting){
				return;
			}

			if(SkillPopUp.activeSelf){
				return;
			}


			if(!IsSkillActive()){
				return;
			}
			
			if(!CanUse){
				return;
			}
			
			#endregion tickets

			//use Skill
			StartTimer();
			behaviour.EmitSkillAttackFact(SlotNum);
		}

		private void checkCanUse(){
		    // CanUse is recomputed every frame from current SP. Clearing Block2 still defers to
		    // IsWaiting in SelfBlockBtnOff.
		    if (this.SP > mainUI.Sp)
		    {
		        CanUse = false;
                //slot1は大きい画面の下のブロック
                if(!Block2.activeSelf)
                {
                    Block2.SetActive(true);
                }
            }
            else if (this.SP <= mainUI.Sp)
		    {
		        CanUse = true;
		        SelfBlockBtnOff();
            }
		}

        private void eventSetUp()
        {
            setPressEvent();
            setUpEvent();
        }
		
        private void setPressEvent()
        {
            // Down and up get separate EventTrigger components on Btn. Each replaces its own
            // trigger list, so neither wipes the other.
            EventTrigger eventTrigger = Btn.AddComponent<EventTrigger>();
            eventTrigger.triggers = new List<UnityEngine.EventSystems.EventTrigger.Entry>();

            UnityEngine.EventSystems.EventTrigger.Entry entry_PointerDown = new UnityEngine.EventSystems.EventTrigger.Entry();

            entry_PointerDown.eventID = UnityEngine.EventSystems.EventTriggerType.PointerDown;

            entry_PointerDown.callback.AddListener(OnPress);

            eventTrigger.triggers.Add(entry_PointerDown);
           
        }

        private void setUpEvent()
        {

            EventTrigger eventTrigger = Btn.AddComponent<EventTrigger>();
            eventTrigger.triggers = new List<UnityEngine.EventSystems.EventTrigger.Entry>();

            UnityEngine.EventSystems.EventTrigger.Entry entry_PointerUp = new UnityEngine.EventSystems.EventTrigger.Entry();

            entry_PointerUp.eventID = UnityEngine.EventSystems.EventTriggerType.PointerUp;

            entry_PointerUp.callback.AddListener(OnUp);

            eventTrigger.triggers.Add(entry_PointerUp);
        }
        public void StartTimer(){

            // StartTimer can be called directly, so the SP check is repeated here.
            if(mainUI.Sp < SP)
            {
                return;
            }
			// Animator speed is the inverse of the wait so the "Timer" clip, assumed to last one
			// second, ends as the cooldown ends. For example, a 4 second wait gives speed 0.25. A
			// wait of zero gives an infinite speed.
			timer.speed = 1/(float)WaitTime;
			Debug.Log(timer.speed);

			IsMovingTimer = true;

			timer.Play("Timer");
            
	        //skillの使用したひから開始
			StartCoroutine(waitmoments((float)WaitTime, () => {
                IsMovingTimer = false;
			}));

	        System.Action spAction = () =>
	        {
				SPValue.text = "<color=#FFFFFF>" + SP.ToString() + "</color>";
			};
	        StartCoroutine(waitmoments((float)WaitTime, spAction));

			// Every other slot is locked for the user's action interval. This slot is guarded by
			// its own timer instead.
			blockBtnOff((float)UsoloDataStore.Instance.GetModel<SingleCampaign.Structure.MainViewInfo>().user.action_interval);
			
		}

		//アイコンの画像変更に使う
		//use this to change the icon picture
        public void SetIcon(GetImageFromWeb image_from_web)
        {
            image_from_web.GetSkillIcon(Icon, SkillImg.ToString());
        }

		/// <summary>
		/// ほかの配置されているボタンの効果を無効にする
        /// Disable the effect of the other deployed buttons
        /// </summary>
        /// <param name="time">Time.</param>
        private void blockBtnOff(float time)
		{
			// Slots are found by the GameObject names "Skill_1" to "Skill_5", with SlotNum assumed
			// to be zero based. A missing name throws.
			for(int i = 0; i<btnLength; i++){
				if(SlotNum != i){
					var self = GameObject.Find("Skill_"+(i+1)).GetComponent<SkillParam>();
					self.SelfBlockBtnOn(time);
				}
			}
		}
        /// <summary>
        /// 自分自身の押されているボタンを有効にする
        /// Make the button being pressed its own enable
        /// </summary>
		public void SelfBlockBtnOff()
		{
            //Block2は小さい方のボタン
			if(CanUse && !IsWaiting && Block2.activeSelf){
				Block2.SetActive(false);
				SPValue.text = "<color=#FFFFFF>" + SP.ToString() + "</color>";
            }

		}
		
        /// <summary>
        /// 自分自身の押されているボタンを無効にする
		/// Make the button being pressed its own disable
		/// </summary>
		/// <param name="time">Time.</param>
		public void SelfBlockBtnOn(float time)
		{
			Block2.SetActive(true);
			IsWaiting = true;

            // ドンピシャで殴った瞬間に戦闘終了(仕様)だと、Coroutineが
            // 回りっぱなしでエラーになるので、止める。
            System.Action waitCallback = () =>
            {
                IsWaiting = false;
		        SelfBlockBtnOff();
		    };

		    // Only this slot's lock coroutine is replaced, so a new lock restarts the wait instead
		    // of stacking a second unlock. The cooldown coroutines started in StartTimer keep
		    // running.
		    if (wait != null)
		    {
                // Do not use StopAllCoroutines() method because it leaves the wait of unlock of all the skills.
                StopCoroutine(wait);
            }
		    wait = waitmoments(time, waitCallback);
		    StartCoroutine(wait);
		}

        /// <summary>
        /// This locks the slot with no timed unlock. Only SelfBlockBtnCancel or a later
        /// SelfBlockBtnOn opens it again.
        /// </summary>
        public void SelfBlockBtnOn_NoCallback()
        {
            Block2.SetActive(true);
            if (wait != null)
            {
                // Do not use StopAllCoroutines() method because it leaves the wait of unlock of all the skills.
                StopCoroutine(wait);
            }
        }

		#region waitMomets
        //指定分w立ってから
		//do after the given time past

        System.Collections.IEnumerator wait = null;

	    private int btnLength = 5;

		/// <summary>
		/// After the delay the action also waits until no wave transition is in progress, so
		/// unlocks never land mid transition.
		/// </summary>
		private IEnumerator waitmoments(float time, System.Action action){

		    yield return new WaitForSeconds(time);

            while (behaviour.UsoloViewManager.IsTransitioningWave)
            {
                yield return null;
            }

			action();
		}
		#endregion 
		
		#region 強制的に時間を0にして使える状態にする


		//強制的に時間を0にして使える状態にする
		//Make the time zero and usable state forcibly
		public void SelfBlockBtnCancel()
		{
			// Forcing "idle" also makes IsSkillActive true at once.
			timer.Play("idle");
			IsMovingTimer = false;
			IsWaiting = false;
		    if (wait != null)
		    {
                // Do not use StopAllCoroutines() method because it leaves the wait of unlock of all the skills.
                StopCoroutine(wait);
            }
			Block2.SetActive(false);
				SPValue.text = "<color=#FFFFFF>" + SP.ToString() + "</color>";
			
		}
		
		
		#endregion
		
		#region event

        //押された時に感知する
        //when pressed
		public void OnPress(BaseEventData ev){

            pressTime = 0;
            isPress = true;
            // A SkillID of 0 marks an empty slot, which neither fires nor opens a popup.
            if (this.SkillID == 0) { return; }
           
            
            Debug.Log("Press");
		}
        //離された時に呼び出す
        //to be called when released
        public void OnUp(BaseEventData ev) {
            isPress = false;

            if (this.SkillID == 0)
            {
                pressTime = 0;
                return;
            }    

		    // A release at or under 0.5 s counts as a tap. A long press has already set isPress to
		    // false and opened the popup, so the release only resets pressTime.
		    if(pressTime <= LONG_PRESS_DECISION_TIME){
					
			Debug.Log ("Skill activate");
					
				
					
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_tap_001"));
					
			pressTime = 0;
			SkillActivate();
		    }
		    
		    pressTime = 0;
		}
        private void timeCount()
        {
            if (!isPress) return;
            
            pressTime += 1 * Time.deltaTime;

            Debug.Log(pressTime);

			//長押しubする
			//do long press

            if (pressTime > LONG_PRESS_DECISION_TIME && this.SkillID != 0 && !SkillPopUp.activeSelf)
            {
                Debug.Log("popup");
                // isPress is cleared first so the popup request is sent only once per press.
                isPress = false;
                SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_PopupOpenAnim"));

				behaviour.SendAsynchronusSkillInfo(SlotNum, (info) => {
					SkillPopUpManager popupUp = SkillPopUp.GetComponent<SkillPopUpManager>();
					popupUp.SetupData(info);
					popupUp.IsActive = IsSkillActive;
					popupUp.Activate = SkillActivate;
					popupUp.SkillSlot = SlotNum;
					popupUp.SkillImage.sprite = this.Icon.GetComponent<Image>().sprite;
					
					SkillPopUp.SetActive(true);
				});
                
            }
        }
		#endregion event
	}
}
