/*
 * Exercises each NativeUtilitiesPluginInterface call once in Start, appending each result to a
 * StringBuilder and logging it. IsRooted and ShowAlert answer later through TestIsRooted and
 * TestShowAlert on the object named "Main Camera". The alert answer triggers LogOutPut, which
 * copies everything collected so far into a GUIText named TestNativeUtilities.
 */
using UnityEngine;
using Aries.NativeInterfaces;
using System;
using System.Text;

/// <summary>
/// NativeUtilities用サンプルシーン
/// </summary>
public class NativeUtilitiesExampleScene : MonoBehaviour {

    /// <summary>
    /// Shared by Start and both callbacks; it is displayed only when the alert callback runs.
    /// </summary>
    StringBuilder sb = new StringBuilder();

	// Use this for initialization
	void Start () {

        // バージョンを取得
        String version = NativeUtilitiesPluginInterface.GetVersionName();
        // Each result goes both into the on-screen text and into the Unity log with a plugin
        // prefix.
        sb.Append("GetVersionName: " + version + "\n");
		Debug.Log("[NativeUtilitiesPlugin] GetVersionName: " + version);

        // バージョンコードを取得
        int number = NativeUtilitiesPluginInterface.GetVersionCode();
        sb.Append("GetVersionCode: " + number + "\n");
		Debug.Log("[NativeUtilitiesPlugin] GetVersionCode: " + number);
		
        // アプリケーションIDを取得
        String packageName = NativeUtilitiesPluginInterface.GetApplicationPackageName();
        sb.Append("GetApplicationPackageName: \n" + packageName + "\n");
		Debug.Log("[NativeUtilitiesPlugin] GetApplicationPackageName: " + packageName);

        // プラグインのビルド日時を取得
        String date = NativeUtilitiesPluginInterface.GetBuildTime();
        sb.Append("GetBuildTime: " + date + "\n");
		Debug.Log("[NativeUtilitiesPlugin] GetBuildTime: " + date);

        // ネットワーク種別を取得
        int networkStatus = NativeUtilitiesPluginInterface.GetNetworkStatus();
        sb.Append("GetNetworkStatus: " + networkStatus + "\n");
		Debug.Log("[NativeUtilitiesPlugin] GetNetworkStatus: " + networkStatus);

        // アプリケーションのメモリ使用量をMbで取得
        int usedMemorySize = NativeUtilitiesPluginInterface.GetUsedMemorySize();
        sb.Append("GetUsedMemorySize: " + usedMemorySize + "\n");
		Debug.Log("[NativeUtilitiesPlugin] GetUsedMemorySize: " + usedMemorySize);

        // システムのメモリ使用量をMbで取得
        int systemMemorySize = NativeUtilitiesPluginInterface.GetSystemMemorySize();
        sb.Append("GetSystemMemorySize: " + systemMemorySize + "\n");
		Debug.Log("[NativeUtilitiesPlugin] GetSystemMemorySize: " + systemMemorySize);

        // フリーストレージを取得
        int freeStorageSize = NativeUtilitiesPluginInterface.GetFreeStorageSize();
        sb.Append("GetFreeStorageSize: " + freeStorageSize + "\n");
		Debug.Log("[NativeUtilitiesPlugin] GetFreeStorageSize: " + freeStorageSize);

        // クリップボードに保存
        NativeUtilitiesPluginInterface.SetClipBoard("copy to clipboard");

        // sleepModeを不許可に
        NativeUtilitiesPluginInterface.SetSleepModeDisabled(true);

        // ネットワークが設定されているか
        bool networkFlag = NativeUtilitiesPluginInterface.IsNetworkConnected();
        sb.Append("IsNetworkConnected: " + networkFlag + "\n");
		Debug.Log("[NativeUtilitiesPlugin] IsNetworkConnected: " + networkFlag);

        // アプリケーションがインストールされているか
        bool installFlag = false;
        // False is assigned first and then replaced by the plugin's answer for that package name.
        installFlag = NativeUtilitiesPluginInterface.IsAppInstalled("jp.co.daldatra.aries.plugin");
        sb.Append("IsAppInstalled: " + installFlag + "\n");
		Debug.Log("[NativeUtilitiesPlugin] IsAppInstalled: " + installFlag);

        // サブアカウントを使用しているか
        bool subAccountFlag = NativeUtilitiesPluginInterface.IsSubAccount();
        sb.Append("IsSubAccount: " + subAccountFlag + "\n");
		Debug.Log("[NativeUtilitiesPlugin] IsSubAccount: " + subAccountFlag);

        // ルート化されているか
        NativeUtilitiesPluginInterface.IsRooted("Main Camera", "TestIsRooted");

        // アラートダイアログを表示
        NativeUtilitiesPluginInterface.ShowAlert("title", "message", "button", "Main Camera", "TestShowAlert");
	}




	// Update is called once per frame
	void Update () {

	}


    /// <summary>
    /// Reached only if this component sits on the GameObject named "Main Camera", the target given
    /// to IsRooted; the call names this method as a string, so it can stay private.
    /// </summary>
    private void TestIsRooted(String message) {
        sb.Append("From Native(isRooted): " + message + "\n");
		Debug.Log("[NativeUtilitiesPlugin] From Native(isRooted): " + message);
    }

    private void TestShowAlert(String message) {
        sb.Append("From Native(showAlert): " + message + "\n");
		Debug.Log("[NativeUtilitiesPlugin] From Native(showAlert): " + message);

        // The screen text is refreshed only here, so a rooted result that arrives after the alert
        // answer is logged and appended but not shown.
        LogOutPut();
    }

    /// <summary>
    /// ログ出力
    /// </summary>
    private void LogOutPut() {
        // Needs a GameObject named TestNativeUtilities that carries a GUIText; each call replaces
        // its text with everything collected so far.
        GUIText idText = GameObject.Find("TestNativeUtilities").GetComponent<GUIText>();
        idText.text    = sb.ToString();
    }
}
