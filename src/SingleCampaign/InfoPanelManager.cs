/*
 * Builds a column of InfoPanel instances, one for each active battle member, from data in
 * UsoloDataStore. OnEnable asks BehaviourController for member info and passes CreateView as the
 * callback. CreateView destroys the previous panels, instantiates the "info_panel" prefab for each
 * member in DISPLAY_ORDER, and fills in name, HP/SP, job icon, attack/defence values, card icons
 * and buff/debuff status. Start adds a Button to the background that hides this object, also hides
 * it on a forced reload, and shifts the panel container for some menu positions. Because building
 * happens on enable, each time the object is shown again the panels are rebuilt from current data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SingleCampaign.Structure;
using Gemini;
using UnityEngine.UI;
using System;

namespace SingleCampaign
{
    public class InfoPanelManager : MonoBehaviour
    {
        /// <summary>
        /// These are indices into MemberDetailInfo.members, and panels appear top to bottom in this
        /// order: 3, 1, 0, 2, 4. An index outside the members array is logged and skipped.
        /// </summary>
        private static readonly int[] DISPLAY_ORDER = new[] { 3, 1, 0, 2, 4 };

        public BehaviourController BehaviourController;
        public GameObject BackgroundObject;
        public GameObject PlayerInfoes;

        /// <summary>
        /// Holds the panels from the last build, so the next build can destroy them first.
        /// </summary>
        GameObject[] panels;
        Button backgroundButton;

        // Use this for initialization
        void Start()
        {
            // Setup runs only while backgroundButton is unset. If BackgroundObject is missing,
            // Start logs and returns without subscribing to the reload event and without moving
            // the container.
            if (backgroundButton == null)
            {
                if (BackgroundObject == null)
                {
                    Debug.LogError("not reference BackgroundImage.");
                    return;
                }
                this.backgroundButton = this.BackgroundObject.AddComponent<Button>();
                this.backgroundButton.onClick.AddListener(new UnityEngine.Events.UnityAction(BackgroundObject_OnClicked));
                this.BehaviourController.OnForceReload += BehaviourController_OnForceReload;
            }
            slideInfoPanel();
        }

        private void OnEnable()
        {
            // CreateView runs whenever BehaviourController invokes the callback, so each enable
            // leads to a fresh build.
            this.BehaviourController.SendAsynchonusMemberInfo(CreateView);
        }

        private void slideInfoPanel()
        {
            MyUserInfo my_info = UsoloDataStore.Instance.GetModel<MainViewInfo>().user;
            int menu_side = (int)my_info.usolo_config.usolo_menu_position;

            // Menu positions 1 and 3 move the container to x 135, y -4.5, and every other value
            // keeps the position from the scene.
            if (menu_side == 1 || menu_side == 3)
            {
                RectTransform panelTransform = this.PlayerInfoes.GetComponent<RectTransform>();
                panelTransform.anchoredPosition = new Vector2(135f, -4.5f);
                panelTransform.localPosition = new Vector3(135f, -4.5f, 0f);
            }
        }

        private void CreateView()
        {
            if (panels != null)
            {
                foreach (var oldPanel in panels)
                {
                    Destroy(oldPanel);
                }
            }

            // Assumes this bundle is already loaded; it supplies both the card icons and the
            // status icons.
            var singlecampaign_image_pack = AssetLoader.Instance.GetLoadedAssetBundle("singlecampaign_image_pack");
            var zenryoku_icon_object = singlecampaign_image_pack.LoadAsset<GameObject>("zenryoku_kaihou_icon");

            var panel = AssetLoader.Instance.GetAsset("singlecampaign_info_panel", "info_panel");
            if (panel == null)
            {
                Debug.LogError("info_panel prefab is not found in asset bundle!");
                return;
            }

            var actives = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            var readys = new List<GameObject>();

            int i = 0;
            // Identifies the local user, whose name is highlighted below.
            var my_id = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id;
            var members = UsoloDataStore.Instance.GetModel<MemberDetailInfo>().members;
            foreach (int order in DISPLAY_ORDER)
            {
                if (order < 0 || order >= members.Length)
                {
                    Debug.LogError("DISPLAY_ORDERが異常です。プログラムを確認してください 異常値=" + order);
                    continue;
                }

                var member = members[order];
                if (member == null)
                {
                    Debug.LogError("order " + order + " のMemberDetailInfoはありませんでした");
                    continue;
                }

                //アクティブメンバーでなかったら処理を行わない
                if (!actives.HasMember(member.usolo_battle_user_data_id))
                {
                    continue;
                }
                // full_players is keyed by usolo_battle_user_data_id, and the HasMember check
                // above comes before this lookup.
                var fullMember = actives.full_players[member.usolo_battle_user_data_id];//表示する情報を持っている

                var panelObject = Instantiate(panel);
                // Setting transform.parent keeps the world scale, so the local scale is reset to
                // 1.
                panelObject.transform.parent = this.PlayerInfoes.transform;
                panelObject.transform.localScale = new Vector3(1f, 1f, 1f);
                var trans = panelObject.GetComponent<RectTransform>();
                // i counts only the panels actually built, so skipped members leave no gap. For
                // example, with a panel height of 60, successive panels sit at y -36, -110 and
                // -184, a step of 60 plus 14.
                trans.anchoredPosition = new Vector2(12f, -36f + (float)(i * (trans.sizeDelta.y + 14)) * -1);

                var panelComponent = panelObject.GetComponent<InfoPanel>();
                //これは起こらないはず
                if (panelComponent == null)
                {
                    Debug.LogError("panelComponent is not set InfoPanel Component");
                    // This returns from CreateView entirely, so members later in the order get no
                    // panel.
                    return;
                }

				//initialize icon
				foreach (var h in panelComponent.ZenryokuKaihouIcon)
				{
					// All card icons are hidden first, so slots with no matching card stay off.
					h.gameObject.SetActive(false);
				}

				if (fullMember.uattack_cards != null && fullMember.uattack_cards.Length > 0)
				{
					for (var k = 0; k < fullMember.uattack_cards.Length; k++)
					{
						// Card k maps to icon k, and cards beyond the number of icons are ignored.
						// The icon is looked up as the child named "<attribute>_<sex>", and a
						// missing child or Image leaves that slot hidden.
						if (k >= panelComponent.ZenryokuKaihouIcon.Length)
						{
							break;
						}
						var image_obj = zenryoku_icon_object.transform.FindChild(fullMember.uattack_cards[k].attribute + "_" + fullMember.uattack_cards[k].sex);
						if (image_obj == null)
						{
							continue;
						}
						var image = image_obj.gameObject.GetComponent<Image>();
						if (image == null)
						{
							continue;
						}
						panelComponent.ZenryokuKaihouIcon[k].gameObject.SetActive(true);
						panelComponent.ZenryokuKaihouIcon[k].sprite = image.sprite;
					}
				}

                panelComponent.NameText.text = fullMember.name;
                if (fullMember.usolo_battle_user_data_id == my_id)
                {
                    // The local user's name is tinted yellow; every panel is a fresh instance, so
                    // the other panels keep the prefab colour.
                    panelComponent.NameText.color = new Color(255 / 255f, 210 / 255f, 0 / 255f);
                }
                // The "#,0" format groups thousands, so 12345 and 20000 show as "12,345/20,000".
                panelComponent.HpText.text = string.Format("{0:#,0}/{1:#,0}", member.hp, fullMember.max_hp);
                panelComponent.SpText.text = string.Format("{0:#,0}/{1:#,0}", member.sp, fullMember.max_sp);
                // Relies on a scene object at the hierarchy path "<uuid>/Job/JobPosition/Job" that
                // carries a PlayerLoad.
                panelComponent.JobImage.sprite = GameObject.Find(fullMember.uuid + "/Job/JobPosition/Job").GetComponent<PlayerLoad>().IconImg;
				panelComponent.AttackValueText.text = string.Format("{0:#,0}", member.attack);
				panelComponent.DefenceValueText.text = string.Format("{0:#,0}", member.defense);
                // A member counts as CPU when it passed HasMember but IsActive reports it as not
                // active.
                panelComponent.SetIsCpuUser(!UsoloDataStore.Instance.GetModel<SingleCampaign.Structure.ActiveMembersInfo>().IsActive(fullMember.usolo_battle_user_data_id));

                //strat state is no camp
                ((Component)panelComponent.AttackPerText).gameObject.SetActive(false);
                ((Component)panelComponent.AttackStatusIcon).gameObject.SetActive(false);
                ((Component)panelComponent.DefencePerText).gameObject.SetActive(false);
                ((Component)panelComponent.DefenceStatusIcon).gameObject.SetActive(false);

                //set state of members
                if (member.statuses != null && member.statuses.Length > 0)
                {
                    // Each status can overwrite the attack or defence display, so a later status
                    // of the same kind wins.
                    foreach (var status in member.statuses)
                    {
                        // Statuses whose value times 100 floors below 1 are skipped, including
                        // zero and negative values: 0.005 gives 0 and is skipped, while 0.25 gives
                        // 25 and is shown.
                        if (Math.Floor(status.value * 100) < 1)//小数点が1つでも出たら１として考えたいため
                        {
                            continue;
                        }

                        // For example, 0.1234 rounds to 0.123, and the ceiling of 100 times that
                        // is 13, shown as "+13%". The "+#;-#;" pattern prints a sign and leaves
                        // the zero case empty.
                        var rate = Math.Round(status.value, 3, MidpointRounding.AwayFromZero);//四捨五入、三桁表示
                        rate = Math.Ceiling(100 * rate);//最大繰り上げ処理
                        // Only the status_effect codes 50, 51, 60 and 62 change the panel, and all
                        // others are ignored. Buffs are coloured red and debuffs light blue.
                        if (status.status_effect == 50)//攻撃バフ
                        {
                            panelComponent.AttackPerText.text = string.Format("{0:f0}%", rate.ToString("+#;-#;"));
                            panelComponent.AttackPerText.color = Color.red;
                            panelComponent.AttackPerText.gameObject.SetActive(true);
                            panelComponent.AttackStatusIcon.gameObject.SetActive(true);
                            setupStatusIcon(panelComponent.AttackStatusIcon, status, "attack_buff_icon", singlecampaign_image_pack);
                        }
                        else if (status.status_effect == 51)//攻撃デバフ
                        {
                            panelComponent.AttackPerText.text = string.Format("{0:f0}%", rate.ToString("+#;-#;"));
                            panelComponent.AttackPerText.color = new Color(0 / 255f, 170 / 255f, 255 / 255f);
                            panelComponent.AttackPerText.gameObject.SetActive(true);
                            panelComponent.AttackStatusIcon.gameObject.SetActive(true);
                            setupStatusIcon(panelComponent.AttackStatusIcon, status, "attack_debuff_icon", singlecampaign_image_pack);
                        }
                        else if (status.status_effect == 60)//防御バフ
                        {
                            panelComponent.DefencePerText.text = string.Format("{0:f0}%", rate.ToString("+#;-#;"));
                            panelComponent.DefencePerText.color = Color.red;
                            panelComponent.DefencePerText.gameObject.SetActive(true);
                            panelComponent.DefenceStatusIcon.gameObject.SetActive(true);
                            setupStatusIcon(panelComponent.DefenceStatusIcon, status, "defence_buff_icon", singlecampaign_image_pack);
                        }
                        else if (status.status_effect == 62)//防御デバフ
                        {
                            panelComponent.DefencePerText.text = string.Format("{0:f0}%", rate.ToString("+#;-#;"));
                            panelComponent.DefencePerText.color = new Color(0 / 255f, 170 / 255f, 255 / 255f);
                            panelComponent.DefencePerText.gameObject.SetActive(true);
                            panelComponent.DefenceStatusIcon.gameObject.SetActive(true);
                            setupStatusIcon(panelComponent.DefenceStatusIcon, status, "defence_debuff_icon", singlecampaign_image_pack);
                        }
                    }
                }

                readys.Add(panelObject);
                ++i;
                panels = readys.ToArray();
            }
        }

        /// <summary>
        /// Loads the ImagePack prefab named prefabName from the bundle and shows Images[level - 1];
        /// for example, level 1 uses Images[0]. Level 0 hides the icon and leaves its sprite
        /// unchanged, and a negative level or one above the number of images is logged and hidden.
        /// This can therefore hide an icon that the caller has just activated.
        /// </summary>
        private void setupStatusIcon(UnityEngine.UI.Image img, StatusInfo info, String prefabName, AssetBundle bundle)
        {
            var assetObject = bundle.LoadAsset<GameObject>(prefabName);
            var pack = assetObject.GetComponent<ImagePack>();
            if (pack == null)
            {
                Debug.LogError("asset bundle load error: " + prefabName);
                return;
            }

            if (info.level > pack.Images.Length || info.level < 0)//状態異常状態
            {
                Debug.LogError("out of range info.level is " + info.level);
                //バグではあるがとりあえずnull参照例外出さないでしておく
                img.gameObject.SetActive(false);
                return;
            }

            if (info.level <= 0)//状態異常ではない
            {
                img.gameObject.SetActive(false);
            }
            else
            {
                img.gameObject.SetActive(true);
            }
            if (info.level > 0)
            {
                img.sprite = pack.Images[info.level - 1];
            }
        }

        void BackgroundObject_OnClicked()
        {
            // Hiding the whole object means the next enable rebuilds the panels through OnEnable.
            this.gameObject.SetActive(false);
        }

        private void BehaviourController_OnForceReload()
        {
            this.gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
