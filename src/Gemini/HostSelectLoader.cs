/*
 * Debug start-up component whose Start loads the Webview scene at once. OnGUI draws an IMGUI
 * toggle that opens a panel. The panel can write PlayerPrefs debug flags, wipe all PlayerPrefs,
 * and jump to the single campaign tutorial bundle scene.
 */
using Aries.DebugUtilities;
using UnityEngine;

namespace Gemini
{
	public class HostSelectLoader : MonoBehaviour
	{
		public HostSelectorController Controller;
		public GameObject HostSelectPrefab;
		
		bool isVisiblePanel = false;

		void Start()
		{
			Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
		}

		//Debug
		public void OpenSelector()
		{
			
		}
		
		public void SetUuid(string uuid)
		{
			
		}
		
		public void HostSelectorController_OnSaved()
		{
			
		}
		
		public void HostSelectorController_OnCanceled()
		{
			

		}

		void OnGUI(){
			if(GUI.Button(new Rect(0,0,200,40),"show debug panel")){
				// Flips the panel and hides HostSelectPrefab while the panel is visible, then
				// shows it again when the panel closes.
				isVisiblePanel =! isVisiblePanel;
				HostSelectPrefab.SetActive(!isVisiblePanel);
			}

			if(isVisiblePanel)
			{
				GUI.Box(new Rect(40,70,500,840) , "client debug panel");
				
				GUI.Label(new Rect(50,270,200,60) , "Alloc Viewer(FPS)");
				if(GUI.Button(new Rect(50,310,200,60),"ON"))
				{
					// Flags are stored as "ON"; the OFF buttons delete the key instead of writing
					// a different value.
					PlayerPrefs.SetString("DEBUG_ALLOC_VIEWER", "ON");
				}
				if(GUI.Button(new Rect(300,310,200,60),"OFF"))
				{
					if(PlayerPrefs.HasKey("DEBUG_ALLOC_VIEWER"))
					{
						PlayerPrefs.DeleteKey("DEBUG_ALLOC_VIEWER");
					}
				}
				
				//PlayerPrefsを全て消去
				if(GUI.Button(new Rect(50,390,310,60),"PlayerPrefsを全消去"))
				{
					// Removes every key, including the is_rooted value that RootChecker saves.
					PlayerPrefs.DeleteAll();
				}
				
				// 新進軍のデバッグメニュー
				GUI.Label(new Rect(50,500,200,60) , "新進軍デバッグメニュー");
				if(GUI.Button(new Rect(50,530,200,60),"ON"))
				{
					PlayerPrefs.SetString("SINGLECAMPAIGN_DEBUG_MENU", "ON");
				}
				if(GUI.Button(new Rect(300,530,200,60),"OFF"))
				{
					if(PlayerPrefs.HasKey("SINGLECAMPAIGN_DEBUG_MENU"))
					{
						PlayerPrefs.DeleteKey("SINGLECAMPAIGN_DEBUG_MENU");
					}
				}
				
				// 新進軍のチュートリアルへ飛ぶ
				if(GUI.Button(new Rect(50,640,310,60),"チュートリアル"))
				{
					// Loads the tutorial scene through the asset loader, naming common_materials
					// in the accompanying list.
					AssetLoader.Instance.LoadBundleScene("SingleCampaign_tutorial", new string[]{"common_materials"});
				}
			}
		}
	}

}
