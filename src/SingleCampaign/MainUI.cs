/*
 * Drives the battle HUD. Initialize fills the five skill slots from the user's skills, then draws
 * SP, the samkin gauge, money, experience, drop counts and the auto message. The other methods
 * each redraw one part when battle state changes. Money, experience and combo are read from
 * UsoloDataStore's CurrentBattleInfo and are left untouched while it is missing. Drop counts are
 * held here in obtainedItems and shown in the bronze, silver and gold labels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SingleCampaign.Structure;

namespace SingleCampaign
{
    /// <summary>
    /// The battle screen's panel on the UIManager object: skills, SP, gauges, time limit, money, experience, drops and the chat log.
    /// </summary>
    public class MainUI : MonoBehaviour
    {
        /// <summary>
        /// Initialize looks up the objects Skill_1 to Skill_5 by name, so the scene must hold each
        /// of them with a SkillParam.
        /// </summary>
        public const int SKILL_SLOT_NUM = 5;

        public Button ReloadButton;
        public Button MenuBtn;
        public GameObject BlockPanel;
        public GameObject RecoverNextWaveImage;
        public GameObject SkillBlockPanel;
        public GameObject ParalysisPanel;
        public GameObject ComboChance;

        public Text SPText;
        public Image SPGauge;
        public Image SamkinAttackGauge;
        public Text ComboText;
        public Text LimitTimeText;
        public Image LimitTimeGauge;
        public Text MoneyText;
        public Text ExpText;
        public Text BronzeText;
        public Text SilverText;
        public Text GoldText;

        public ChatLogManager ChatLog;
        public AutoMessageManager AutoMessage;

        public bool IsDisableReloadButton;

        /// <summary>
        /// The last SP value passed to SPSet.
        /// </summary>
        public double Sp { get; private set; }

        private ObtainedItems obtainedItems = new ObtainedItems();

        public ObtainedItems ObtainedItems
        {
            get { return obtainedItems; }
        }

        /// <summary>
        /// Slots past the end of the skill list, or all of them when the list is null, get SkillID
        /// 0 and are otherwise left as they were.
        /// </summary>
        public void Initialize(MemberInfo me, WaveInfo wave, BattleInfo battle)
        {
            var skills = UsoloDataStore.Instance.GetModel<MainViewInfo>().user.skills;
            for (int i = 0; i < SKILL_SLOT_NUM; i++)
            {
                var slot = GameObject.Find("Skill_" + (i + 1)).GetComponent<SkillParam>();
                slot.SlotNum = i;
                if (skills == null || i >= skills.Length)
                {
                    slot.SkillID = 0;
                    continue;
                }
                slot.SkillID = skills[i].usolo_battle_skill_data_id;
                slot.SP = skills[i].sp;
                slot.WaitTime = skills[i].action_interval;
                slot.SkillImg = skills[i].img;
                slot.SPValue.text = "<color=#FFFFFF>" + slot.SP.ToString() + "</color>";
                slot.SetIcon(GetComponent<GetImageFromWeb>());
            }
            SPSet(me.max_sp, me.sp);
            SetSamkinAttackGauge(me.uattack_gage);
            UpdateMoney();
            UpdateExp();
            SetDropObjectCounts(obtainedItems);
            AutoMessage.SetMessage();
        }

        public void SPSet(int maxSp, int sp)
        {
            Sp = sp;
            SPText.text = sp + "/" + maxSp;
            // maxSp 0 gives an empty gauge instead of a division by zero. An sp of 30 out of 120
            // shows "30/120" at a quarter fill.
            SPGauge.fillAmount = maxSp > 0 ? (float)sp / maxSp : 0f;
        }

        public void SetSamkinAttackGauge(double gauge)
        {
            // The gauge is taken as a value from 0 to 100: 45 fills 0.45 of it, and 150 is clamped
            // to full.
            SamkinAttackGauge.fillAmount = Mathf.Clamp01((float)gauge / 100f);
        }

        public void SetComboWithComboChanceIs(bool isComboChance)
        {
            var battle = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
            if (battle == null)
            {
                return;
            }
            ComboText.text = battle.current_combo > 0 ? battle.current_combo + " COMBO" : string.Empty;
            // The combo-chance marker shows only while a chance is signalled and the combo is
            // above zero; a zero combo also blanks the text.
            ComboChance.SetActive(isComboChance && battle.current_combo > 0);
        }

        public void SetLimitTime(TimeSpan totalTime, TimeSpan remainingTime)
        {
            // Minutes are total minutes, so they can pass 59. With 75 seconds left of 300, the
            // text shows "01:15" and the gauge sits at 0.25. A zero total leaves the gauge empty.
            LimitTimeText.text = string.Format("{0:00}:{1:00}", (int)remainingTime.TotalMinutes, remainingTime.Seconds);
            LimitTimeGauge.fillAmount = totalTime.TotalSeconds > 0 ? (float)(remainingTime.TotalSeconds / totalTime.TotalSeconds) : 0f;
        }

        public void UpdateMoney()
        {
            var battle = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
            if (battle != null)
            {
                MoneyText.text = battle.virtual_money.ToString();
            }
        }

        public void UpdateExp()
        {
            var battle = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
            if (battle != null)
            {
                ExpText.text = battle.exp.ToString();
            }
        }

        public void ReloadedMoney()
        {
            UpdateMoney();
        }

        public void ReloadedExp()
        {
            UpdateExp();
        }

        /// <summary>
        /// rarity is an ItemRank value: 1 is bronze, 2 silver and 3 gold. Any other value changes
        /// no count but still redraws the labels.
        /// </summary>
        public void SetItemNum(int rarity)
        {
            if (rarity == (int)ItemRank.Common)
            {
                obtainedItems.num_bronze_treasure++;
            }
            else if (rarity == (int)ItemRank.Rare)
            {
                obtainedItems.num_silver_treasure++;
            }
            else if (rarity == (int)ItemRank.SuperRare)
            {
                obtainedItems.num_gold_treasure++;
            }
            SetDropObjectCounts(obtainedItems);
        }

        public void SetDropObjectCounts(ObtainedItems items)
        {
            // The held counts are replaced by a new ObtainedItems built from items, so later
            // SetItemNum increments change this new object and not the one passed in.
            obtainedItems = new ObtainedItems(items);
            BronzeText.text = obtainedItems.num_bronze_treasure.ToString();
            SilverText.text = obtainedItems.num_silver_treasure.ToString();
            GoldText.text = obtainedItems.num_gold_treasure.ToString();
        }

        public void ReceiveChatMessage(string message, MemberInfo member)
        {
            ChatLog.LogSet(message, member);
        }

        /// <summary>
        /// Shows the panel that marks the player as paralysed; OffParalysis hides it.
        /// </summary>
        public void OnParalysis()
        {
            ParalysisPanel.SetActive(true);
        }

        public void OffParalysis()
        {
            ParalysisPanel.SetActive(false);
        }
    }
}
