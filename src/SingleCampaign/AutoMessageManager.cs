/*
 * Builds a list of tappable preset chat messages from the user's stored data and sends the chosen
 * one as a chat post through the scene's BehaviourController. SetMessage fills the scroll area
 * once, and each button sends its own text and closes the wrapper panel. DispPresetList toggles
 * that panel and HidePresetList closes it. Start must have found the GameManager controller before
 * any button is tapped.
 */
using UnityEngine;
using SingleCampaign.Structure;
using UnityEngine.UI;
using Gemini;
namespace SingleCampaign
{
    public class AutoMessageManager : MonoBehaviour
    {

        public GameObject Scroll;
        public GameObject MessageBox;
        private BehaviourController controller;
        public GameObject Wrapper;

        void Start()
        {
            controller = GameObject.Find("GameManager").GetComponent<BehaviourController>();
        }

        void Update()
        {
        }

        /// <summary>
        /// auto_message data
        /// </summary>
        public void SetMessage()
        {
            // Any existing child means the list was already built, so it returns without adding
            // duplicates.
            foreach (Transform child in Scroll.transform)
            {
                // auto_message already initialized
                if(child!=null) return;
            }

            var presetMessages = UsoloDataStore.Instance.GetModel<MainViewInfo>().user.preset_messages;

            if (presetMessages == null)
            {
                Debug.LogError("my auto_messages is null");
                return;
            }
            foreach (var auto_sentense in presetMessages)
            {
                var sentense = auto_sentense.message;
                GameObject clone = Instantiate(MessageBox);
                clone.transform.SetParent(Scroll.transform, false);
                clone.transform.localScale = Vector3.one;
                clone.transform.FindChild("Text").GetComponent<Text>().text = sentense;
                // The lambda captures this iteration's clone, so each button sends the text shown
                // on itself.
                clone.GetComponent<Button>().onClick.AddListener(() => {
                    //sound
                    SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_tap_001"));
                    sendChatMessage(clone);
                    Wrapper.SetActive(false);
                });
            }
        }

        /// <summary>
        /// send auto chat-message
        /// </summary>
        private void sendChatMessage(GameObject btn) {
            // The label text is read back from the button rather than taken from the preset data.
            var msg = btn.transform.FindChild("Text").GetComponent<Text>().text;
            controller.EmitChatMessagePost(msg);            
        }

        /// <summary>
        /// show or hide list of auto_message-wrapper
        /// </summary>
        public void DispPresetList()
        {
            if(Wrapper.activeSelf){
                Wrapper.SetActive(false);
            }else{
                Wrapper.SetActive(true);
                
            }            
        }

        public void HidePresetList()
        {
            // A missing wrapper is tolerated here, unlike in DispPresetList.
            if (Wrapper == null) return;
            Wrapper.SetActive(false);
        }
    }
}
