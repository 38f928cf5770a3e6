/*
 * Exposes the scene's disconnect popup through a static Instance set in Awake, so the last copy to
 * wake wins. It shows and hides the popup and forwards reconnect button presses to OnReconnect
 * subscribers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SingleCampaign {
    public class DisconnectPopupManager : MonoBehaviour {
        private static DisconnectPopupManager instance;
        public GameObject DisconnectPopupObject;

        public event System.Action OnReconnect;

        public static DisconnectPopupManager Instance {
            get {
                return instance;
            }
        }

        private void Awake() {
            instance = this;
        }

        // Use this for initialization
        void Start() {

        }

        // Update is called once per frame
        void Update() {

        }

        public void Show() {
            DisconnectPopupObject.SetActive(true);
        }

        public void Hide() {
            DisconnectPopupObject.SetActive(false);
        }

        public bool IsActive() {
            // activeSelf reflects only the popup's own flag, so this can be true while a parent
            // object is inactive.
            return DisconnectPopupObject.activeSelf;
        }

        public void ReconnectButton_OnClick() {
            if (OnReconnect != null) {
                OnReconnect();
            }
        }
    }
}
