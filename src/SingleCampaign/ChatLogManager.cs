/*
 * Keeps up to 20 received chat messages, newest first, and builds a scrolling list of chat entries
 * from them when toggled. LogSet stamps each message with the server time and inserts it at the
 * front, dropping the oldest when the list is full. DispLogs hides and clears the list if it is
 * showing. Otherwise it instantiates the ChatMine or ChatOther template for each log, fills in the
 * name, time, job icon and text or stamp, and stacks the entries downward. Start must run before
 * DispLogs, which compares each sender's uuid with the player's uuid from the view.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace SingleCampaign {
		public class ChatLog {
				public string Message;
				public Structure.MemberInfo Member;
				public DateTime ReceivedTime;
		}

		public class ChatLogManager : MonoBehaviour {
				public GameObject ChatMine;
				public GameObject ChatOther;
				public GameObject LogsWrapper;
				private ViewManager view;
				public GameObject Scroll;
				public GameObject StampScroll;
				public List<ChatLog> Logs = new List <ChatLog>();

				/// <summary>
				/// LogSet never grows Logs past this count.
				/// </summary>
				private int logLimit = 20;

				void Start () {
						// Requires a GameManager object with a ViewManager; DispLogs reads its
						// PlayerUUID.
						view = GameObject.Find ("GameManager").GetComponent<ViewManager>();
				}

				void Update () {
				}

				void OnDestroy () {
						// The templates themselves are destroyed, with asset destruction allowed.
						DestroyImmediate (ChatMine, true);
						DestroyImmediate (ChatOther, true);
				}
						
				public void LogSet(string _message, Structure.MemberInfo _member){
						ChatLog _chat = new ChatLog ();
						_chat.Message = _message;
						_chat.Member = _member;
						_chat.ReceivedTime = EventTimer.Instance.GetServerCurrentTime ();
						// Example: with 20 logs, index 19 (the oldest) is removed before the new
						// log goes to index 0, so the count stays at 20.
						if(Logs.Count < logLimit){
								Logs.Insert (0, _chat);
						}else{
								Logs.RemoveAt(logLimit-1);
								Logs.Insert (0, _chat);
						}
				}

				public void HideLogs(){
					LogsWrapper.SetActive(false);
					// Removes the instantiated entries so the next DispLogs rebuilds them from
					// Logs.
					foreach (Transform child in Scroll.transform) {
						Destroy (child.gameObject);
					}
				}

				public void DispLogs(){

						// Acts as a toggle: a second call hides and clears the list instead of
						// redrawing it.
						if (LogsWrapper.activeSelf) {
								HideLogs ();
								return;
						}

						// basePosY is padding added to each entry's height; nextPosY is the top of
						// the next entry, applied as a negative anchored y.
						var basePosY = 30.0f;
						var nextPosY = 50.0f;
						for (int i = 0; i < Logs.Count; i++) {
								var ChatLog = Logs [i];
								var targetCharacter = ChatOther;
								if (view.PlayerUUID == ChatLog.Member.uuid) {
										targetCharacter = ChatMine;
								}

								float size;

								// Entries are created in Logs order, so the newest message sits at
								// the top.
								var createdCharacter =	Instantiate (targetCharacter);
								createdCharacter.transform.parent = Scroll.transform;
								var target = createdCharacter.transform.FindChild ("NameAndTime");
								var fukidashiFrame = createdCharacter.transform.FindChild ("Fukidashi");
								// Looks up the member's character object in the scene, found by
								// uuid, to borrow the job icon; no icon when it is gone.
								var jobObject = GameObject.Find (Logs [i].Member.uuid + "/Job/JobPosition/Job");
								var jobIcon = jobObject != null ? jobObject.GetComponent<PlayerLoad> ().IconImg : null;
								// 自分の場合、名前を黄色に
								var name = ChatLog.Member.name;
								var time = ChatLog.ReceivedTime.ToString("HH:mm"); 
								if (view.PlayerUUID == ChatLog.Member.uuid) {
										name = string.Format ("<color=yellow>{0}</color>", name);
								}
								target.GetComponent<Text> ().text = string.Format ("{0} {1}", name, time);

								Sprite stampImage = StampManager.Instance.FindStampByName(ChatLog.Message);

								// A message that matches a stamp name is shown as a stamp; the
								// balloon image is made fully transparent and sized 130 by 130.
								if(stampImage != null){
										var stampObject = StampManager.Instance.CreateStampObject(ChatLog.Message,stampImage, false);
										stampObject.transform.SetParent(fukidashiFrame.transform);

										var stampRectTransform = stampObject.GetComponent<RectTransform>();
										if (view.PlayerUUID == ChatLog.Member.uuid) {
												stampRectTransform.anchoredPosition = new Vector2 (202.0f, 0.0f);;
										}else{
												stampRectTransform.anchoredPosition = Vector2.zero;
										}
										stampObject.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);

										var targetTransform = fukidashiFrame.transform.Find ("Image");
										var fukidashiFrameImage = targetTransform.GetComponent<Image>() as Image;
										fukidashiFrameImage.color = new Color (0.0f, 0.0f, 0.0f, 0.0f);

										var fukidashiFrameRectTransform = targetTransform.GetComponent<RectTransform>() as RectTransform;
										fukidashiFrameRectTransform.sizeDelta = new Vector2(130.0f, 130.0f);

								}else{
										fukidashiFrame.transform.FindChild ("Text").GetComponent<Text> ().text = ChatLog.Message;
										fukidashiFrame.GetComponent<TextFrameExpander> ().AdjustFrame ();
								}

								// Entry height is 30 plus the name bar height plus the balloon
								// image height; e.g. 30 + 20 + 130 = 180 for a stamp under a
								// 20-high name bar.
								size = (basePosY + target.GetComponent<RectTransform> ().sizeDelta.y + fukidashiFrame.transform.FindChild ("Image").GetComponent<RectTransform> ().sizeDelta.y);
								createdCharacter.transform.FindChild ("Image").GetComponent<Image> ().sprite = jobIcon;
								createdCharacter.GetComponent<RectTransform>().anchoredPosition = new Vector3 (0.0f, -nextPosY, 0.0f);
								createdCharacter.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
								nextPosY += size;
						}
						
						// Sets the scroll content height to the total stacked height so every
						// entry can be scrolled into view.
						Scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(Scroll.GetComponent<RectTransform>().sizeDelta.x, nextPosY);
						LogsWrapper.SetActive(true);
				}
		}
}
