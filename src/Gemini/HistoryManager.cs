/*
 * Keeps a stack of navigation entries (web pages, Unity scenes or blank placeholders) and walks
 * back through it. The push methods add an entry and record it as forefrontHistory, the entry on
 * screen. HistoryBack pops entries until it finds one that differs from forefrontHistory, then
 * calls that entry's Go to navigate there. With one entry or fewer, going back quits the
 * application.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Aries.Common;
using Gemini;
using Gemini.Structure;

namespace Gemini
{
	public class HistoryManager : SingletonMonoBehaviour<HistoryManager>
	{
		private Stack<HistoryInfo> historyStack = new Stack<HistoryInfo> ();
		private HistoryInfo forefrontHistory = null;

		public void PushWebviewHistory (string url)
		{
			// A page is never recorded on an empty stack, so a scene entry must be pushed first.
			if (this.historyStack.Count <= 0) {
				return;
			}
			HistoryInfo peek = this.historyStack.Peek();
			// Reloading the page already on top adds no duplicate entry.
			if (typeof(WebviewHistoryInfo) == peek.GetType() && ((WebviewHistoryInfo)peek).Url.Equals(url)) {
				return;
			}
			
			Debug.Log("history: PushWebviewHistory1: " +  url);
			// URLs matching a pattern from LoginDataStore are recorded as blank entries, which
			// HistoryBack pops and passes over, so going back skips them.
			foreach (NoHistoryInfo info in SingletonMonoBehaviour<LoginDataStore>.Instance.NoHistoryInfoes) {
				if (info.IsMatchPattern(url)) {
					BlankHistoryInfo blank = new BlankHistoryInfo();
					this.historyStack.Push(blank);
					this.forefrontHistory = blank;
					return;
				}
			}
			
			WebviewHistoryInfo info2 = new WebviewHistoryInfo ();
			info2.Url = url;
			this.historyStack.Push (info2);
			this.forefrontHistory = info2;
			Debug.Log("history:pushed: " +  info2.Url);
			this.printHistoryStack();
		}
		

		public void PushUnitySceneHistory (string sceneName)
		{
			UnitySceneHistoryInfo info = new UnitySceneHistoryInfo ();
			info.SceneName = sceneName;
			this.historyStack.Push (info);
			this.forefrontHistory = info;
			Debug.Log("history:pushed: " +  info.SceneName);
			this.printHistoryStack();
		}
		
		public void HistoryBack ()
		{
			this.printHistoryStack ();
			if (this.historyStack.Count <= 1) {
				// 最後に戻ったところがアプリのおわり
				Application.Quit();
				return;
			}
			
			while(true) {
				// If every remaining entry is skipped, the stack ends empty and nothing navigates.
				if (this.historyStack.Count <= 0) {
					return;
				}
				HistoryInfo history = this.historyStack.Pop ();
				if (typeof(WebviewHistoryInfo) == history.GetType()) {
					WebviewHistoryInfo info = (WebviewHistoryInfo)history;
					// An entry equal to what is on screen is discarded, so back lands on the
					// previous distinct page. For example, with stack [Scene A, Url x, Url y] and
					// forefront y, y is popped and skipped, then x is popped and loaded.
					if (typeof(WebviewHistoryInfo) == this.forefrontHistory.GetType()) {
						if (System.String.Equals(info.Url, ((WebviewHistoryInfo)this.forefrontHistory).Url)) {
							continue;
						}
					}
					info.Go();
					return;
				} else if (typeof(UnitySceneHistoryInfo) == history.GetType()) {
					UnitySceneHistoryInfo info = (UnitySceneHistoryInfo)history;
					if (typeof(UnitySceneHistoryInfo) == this.forefrontHistory.GetType()) {
						if (System.String.Equals(info.SceneName, ((UnitySceneHistoryInfo)this.forefrontHistory).SceneName)) {
							continue;
						}
					}
					history.Go();
					return;
				}
			}
		}
		
		public HistoryInfo GetPeek ()
		{
			if (this.historyStack.Count == 0) {
				return null;
			}
			return this.historyStack.Peek ();
		}
		
		/// <summary>
		/// Throws on an empty stack, as Stack.Pop does; PopRemoveInHistoryStack checks GetPeek
		/// first.
		/// </summary>
		public void PopPeekHistory ()
		{
			this.historyStack.Pop ();
		}
		
		public void printHistoryStack ()
		{
			string history = "[printHistoryStack] ";
			foreach (HistoryInfo info in this.historyStack) {
				if (info.GetType () == typeof(WebviewHistoryInfo)) {
					history += "Url(" + ((WebviewHistoryInfo)info).Url + ") > ";
				}
				if (info.GetType () == typeof(UnitySceneHistoryInfo)) {
					history += "Scene(" + ((UnitySceneHistoryInfo)info).SceneName + ") > ";
				}
				if (info.GetType () == typeof(BlankHistoryInfo)) {
					history += "{blank} > ";
				}
			}
			Debug.Log (history);
		}
		
		public void PopRemoveInHistoryStack (string sceneName)
		{
			// Removes consecutive top entries for sceneName and stops at the first entry that is
			// another scene or not a scene. forefrontHistory is left unchanged.
			for (HistoryInfo history = SingletonMonoBehaviour<HistoryManager>.Instance.GetPeek ();
			     history != null &&
			     history.GetType () == typeof(UnitySceneHistoryInfo) &&
				((UnitySceneHistoryInfo)history).SceneName == sceneName;
			     history = SingletonMonoBehaviour<HistoryManager>.Instance.GetPeek ()) {
				SingletonMonoBehaviour<HistoryManager>.Instance.PopPeekHistory ();
			}
		}
	}
}
