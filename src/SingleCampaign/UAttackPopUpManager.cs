/*
 * A popup for a single skill. SetupData fills in the skill's name, description, image and
 * gender/attribute icon, stores the activate callback, plays the open sound and shows the popup.
 * The activate button runs the callback and hides the popup silently. The close button plays the
 * close sound, and hides the popup, only if the popup is showing. While the popup is active, the
 * activate button's interactable state follows Manager.IsControllable every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using SMGCore;
using SingleCampaign.Structure;
using Boomlagoon.JSON;

namespace SingleCampaign {
    public class UAttackPopUpManager : MonoBehaviour {

        private System.Action OnActivateHandler;

        public SamkinAttackManager Manager;
        public SamkinAttackViewManager ViewManager;

        public Text Description;
        public Text SkillName;
        public Image SkillImage;
        public Image SkillIcon;
        public Button ActivateButton;
        public Button CloseButton;

        private void uAttackActivate() {
            if (OnActivateHandler != null) {
                // The handler runs before the popup hides and is kept afterwards, so it stays in
                // place until the next SetupData replaces it.
                OnActivateHandler ();
            }
            this.gameObject.SetActive (false);
        }

        public void SetupData(UAttackDataInfo info, Sprite icon, System.Action onActivate) {
            SkillName.text = info.name;
            Description.text = info.description;
            SkillImage.sprite = icon;
            SkillIcon.sprite = ViewManager.GetGenderAttributeIcon (info.sex, info.attribute);
            OnActivateHandler = onActivate;

            SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_CS_PopupOpenAnim"));

            this.gameObject.SetActive (true);
        }

        public void ClosePopup() {
            if (this.gameObject.activeSelf) {
                SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_CS_PopupCloseAnim"));

                this.gameObject.SetActive (false);
            }
        }

        void Awake() {
            ActivateButton.GetComponent<Button> ().onClick.AddListener (uAttackActivate);
            CloseButton.GetComponent<Button> ().onClick.AddListener (ClosePopup);
        }

        // Update is called once per frame
        void Update() {
            // Assigned only when the value differs, so the button is updated only on a change.
            if (ActivateButton.interactable != Manager.IsControllable) {
                ActivateButton.interactable = Manager.IsControllable;
            }
        }

        void OnEnable() {
            // Each time this popup is enabled, the skill popup at this fixed scene path is
            // deactivated.
            NullSafeUtil.SetActive (NullSafeUtil.Find ("Main Camera/UIManager/UICanvas/PopUpCanvas/SkillPopUp"), false);
        }
    }
}
