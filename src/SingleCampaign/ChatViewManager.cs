/*
 * Handles chat input and shows each posted message as a short-lived balloon over the sender's
 * character. Edited text has its surrogates trimmed and is held in a confirmation holder; Submit
 * sends it through the controller and Cancel discards it. ApplyPostedMessage clones the member's
 * balloon template, empties the member's balloon container and places the clone there. It then
 * shows either a stamp, if the message names one, or truncated and wrapped text. Each step returns
 * silently when an object or component it needs is missing.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SingleCampaign {
        public class ChatViewManager : MonoBehaviour {
                /// <summary>
                /// Longer messages are cut to 19 characters plus "..." in ApplyPostedMessage.
                /// </summary>
                public const int CHAT_MESSAGE_MAX_CHAR_LENGTH = 20;
                
                /// <summary>
                /// Width is measured by StringUtil.StringWidth; text wider than this gets newline
                /// breaks from WrapByStringWidth.
                /// </summary>
                public const int CHAT_MESSAGE_LINE_BREAKING_WIDTH = 20;

                public InputField MessageInputField;

                public BehaviourController Controller;

                public GameObject InputHolder;
                public InputField InputHolderText;

                public Vector3 StampFukidashiPosition;
                public Vector3 MessageFukidashiPosiotion;
                void Awake () {
                }
                
                void Start () {
                }

                /// <summary>
                /// Called when editing ends. The input field is cleared in both branches, and any
                /// non-empty cleaned text moves into the holder for Submit to send.
                /// </summary>
                public void ChatManualInputField_OnEndEdit (string msg) {
                        string cleanChatString = EmojiUtil.TrimSurrogates (msg);
                        
                        // When nothing remains after trimming, any text already pending in the
                        // holder is discarded as well.
                        if (string.IsNullOrEmpty(cleanChatString)) {
                                MessageInputField.text = string.Empty;
                                InputHolderText.text = string.Empty;
                                return;
                        }

                        InputHolder.SetActive (true);
                        InputHolderText.text = cleanChatString;

                        MessageInputField.text = string.Empty;
                }

                /// <summary>
                /// The clone gets the same parent, local position and scale as the original, so it
                /// overlays the template.
                /// </summary>
                private GameObject Clone (GameObject go) {
                        GameObject clone = Instantiate (go) as GameObject;
                        clone.transform.parent = go.transform.parent;
                        clone.transform.localPosition = go.transform.localPosition;
                        clone.transform.localScale = go.transform.localScale;
                        return clone;
                }

                public void ApplyPostedMessage(Structure.MemberInfo targetMemberInfo, string message) {
                        var memberGameObject = GameObject.Find(targetMemberInfo.uuid);
                        if (memberGameObject == null) {
                                return;
                        }
                        var chatCommentResizableTransform = memberGameObject.transform.FindChild("ChatBalloonCommentEffect001.resizable");
                        if (chatCommentResizableTransform == null) {
                                return;
                        }
                        // The clone is shown rather than the template, so the template stays
                        // available for later messages.
                        var newChatCommentResizable = Clone(chatCommentResizableTransform.gameObject);
                        if (newChatCommentResizable == null) {
                                return;
                        }
                        var targetChatBalloonCommentContainer = NullSafeUtil.FindByPath (targetMemberInfo.uuid, "ChatBalloonCommentContainer");
                        if (targetChatBalloonCommentContainer == null) {
                                return;
                        }
                        // Clears the container so the new balloon replaces any earlier one for
                        // this member.
                        foreach (Transform t in targetChatBalloonCommentContainer.transform) {
                                Destroy(t.gameObject);
                        }
                        // Passing false keeps the clone's local position and scale relative to the
                        // container rather than preserving its world placement.
                        newChatCommentResizable.transform.SetParent(targetChatBalloonCommentContainer.transform, false);

                        Sprite stampImage = StampManager.Instance.FindStampByName(message);
                        if(stampImage != null){
                                // Stamp path: hides the text label and copies the stamp's sprite
                                // into the balloon's stamp image.
                                NullSafeUtil.SetActive(newChatCommentResizable.transform.FindChild("MessageCanvas/MessageLabel"), false);
                                var stampObject = StampManager.Instance.CreateStampObject(message,stampImage, false);
                                if (stampObject == null) {
                                        return;
                                }
                                var stampObjectImage = stampObject.GetComponent<Image>();
                                if (stampObjectImage == null) {
                                        return;
                                }
                                var stampImageTransform = newChatCommentResizable.transform.FindChild("StampCanvas/StampImage");
                                if (stampImageTransform == null) {
                                        return;
                                }
                                var stampImageGameObject = stampImageTransform.gameObject;
                                if (stampImageGameObject == null) {
                                        return;
                                }

                                var stampImageGameObjectImage = stampImageGameObject.GetComponent<Image>();
                                if (stampImageGameObjectImage == null) {
                                        return;
                                }
                                stampImageGameObjectImage.sprite = stampObjectImage.sprite;
                                // The created stamp object serves only as a sprite source, so it
                                // is destroyed once its sprite has been copied.
                                Destroy(stampObject);
                                // DispStamp is called again only when the StampManager's Wrapper
                                // is active and the sender's uuid matches the stored local
                                // member's uuid.
                                StampManager stampManager = NullSafeUtil.GetComponent<StampManager>(NullSafeUtil.FindByPath("UICanvas/StampCanvas"), false);
                                if (stampManager != null &&
                                    stampManager.Wrapper.activeSelf &&
                                    UsoloDataStore.Instance.GetModel<Structure.ActiveMembersInfo>() != null &&
                                    UsoloDataStore.Instance.GetModel<Structure.ActiveMembersInfo>().me != null &&
                                    UsoloDataStore.Instance.GetModel<Structure.ActiveMembersInfo>().me.uuid == targetMemberInfo.uuid) {
                                        stampManager.DispStamp();
                                }
                        }else{
                                NullSafeUtil.SetActive(newChatCommentResizable.transform.FindChild("StampCanvas/StampImage"), false);
                                var messageLabelTransform = newChatCommentResizable.transform.FindChild("MessageCanvas/MessageLabel");
                                if (messageLabelTransform == null) {
                                        return;
                                }
                                var messageLabelGameObject = messageLabelTransform.gameObject;
                                if (messageLabelGameObject == null) {
                                        return;
                                }
                                Text messageLabelGameObjectText = messageLabelGameObject.GetComponent<Text>();
                                if (messageLabelGameObjectText == null) {
                                        return;
                                }

                                // Example: a 25-character message becomes its first 19 characters
                                // plus "...", 22 characters in total.
                                if (ChatViewManager.CHAT_MESSAGE_MAX_CHAR_LENGTH < message.Length) {
                                        message = message.Remove(ChatViewManager.CHAT_MESSAGE_MAX_CHAR_LENGTH - 1);
                                        message += "...";
                                }
                                // Wrapping runs after truncation, so the ellipsis counts toward
                                // the measured width.
                                if (ChatViewManager.CHAT_MESSAGE_LINE_BREAKING_WIDTH < StringUtil.StringWidth(message)) {
                                        message = StringUtil.WrapByStringWidth(message, ChatViewManager.CHAT_MESSAGE_LINE_BREAKING_WIDTH, "\n");
                                }
                                messageLabelGameObjectText.text = message;
                        }
                        // Once the balloon is active, the component's Start begins the timer that
                        // hides it.
                        newChatCommentResizable.AddComponent<PopupCleanupManager>();
                        newChatCommentResizable.SetActive(true);
                }

                /// <summary>
                /// Sends only when the holder has text, then hides and clears the holder.
                /// </summary>
                public void Submit () {
                        if (string.IsNullOrEmpty (InputHolderText.text)) {
                                return;
                        }
                        Controller.EmitChatMessagePost (InputHolderText.text);

                        InputHolder.SetActive (false);
                        InputHolderText.text = string.Empty;
                }

                public void Cancel () {
                        InputHolderText.text = string.Empty;
                        InputHolder.SetActive (false);
                }
        }
}
