/*
 * Singleton that parses the login response JSON into resource, no-history, notification, chat and
 * rendering settings, and hands the resource list to the native side. It also keeps the server's
 * resource timestamp in memory and compares it with one persisted in PlayerPrefs. Call
 * SetupLoginData first, then use IsNeedUpdateResources to decide on an update, and call
 * UpdateSavedResourcesTimestamp once that update is done so the next check returns false.
 */
using UnityEngine;
using Aries;
using Aries.Common;
using Aries.FileManager;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using LitJson;

using Gemini.Structure;

namespace Gemini
{
    /// <summary>
    /// ResourceビルドするためのPath情報や、最終アップデート時間の永続化を提供してくれるシングルトンクラス
    /// Preference関連はこのクラスに寄せる
    /// </summary>
    public class LoginDataStore : SingletonMonoBehaviour<LoginDataStore>
    {

        /// <summary>
        /// Null until SetupLoginData runs; each call replaces it with a fresh list.
        /// </summary>
        public List<ResourceInfo> ResourceInfoes { get; set; }

        public List<NoHistoryInfo> NoHistoryInfoes { get; set; }

        public InitializeChatSdk InitalizeChatSdkInfo { get; set; }

        /// <summary>
        /// Raw JSON text of the notifications array, not parsed objects.
        /// </summary>
        public string NotificationInfoes { get; set; }

        /// <summary>Android端末のHWアクセラレーションを有効にするか</summary>
        public bool IsHardwareAcceleration { get; set; }

        public bool IsNativeRenderer { get; set; }

        /// <summary>GoogleAnalyticsのサンプリング率</summary>
        public string GASampleRate { get; set; }

        public string ResourceDownloadDomain { get; set; }

        public string Uid { get; set; }

        private readonly string RESOURCES_TIMESTAMP_PREF_NAME = "resourcelist_timestamp";

        /// <summary>
        /// Server timestamp from the latest SetupLoginData; stays 0 if it never ran.
        /// </summary>
        private double resourcesTimestamp = 0;

        /// <summary>
        /// Set only as the last step of SetupLoginData, so a parse exception earlier leaves it
        /// unchanged.
        /// </summary>
        public bool IsLogined = false;

        /// <summary>
        ///  ログインレスポンスを元に、リソースビルドの情報をセットアップ
        /// </summary>
        /// <param name="loginResponseData"></param>
        public void SetupLoginData(string loginResponseData)
        {
            JSONObject json = JSONObject.Parse(loginResponseData);

            // A missing domain resets the value to null instead of keeping one from an earlier
            // login.
            if (json.ContainsKey("resource_download_domain")) {
                ResourceDownloadDomain = json.GetString("resource_download_domain");
            } else {
                ResourceDownloadDomain = null;
            }

            // Read without a ContainsKey check, unlike the optional fields below.
            resourcesTimestamp = json.GetNumber("resource_timestamp");

            JSONArray resources = json.GetArray("resources");
            // Serialized once and reused for both the native map and the typed list.
            string resoucesJsonText = resources.ToString();

            // XXX NativeにUnityのダウンロード済みAssetのURLを渡す、
            NativeResourceCoordinator.SetupMap(resoucesJsonText, GlobalDefine.CreateResourceDownloadUrl(string.Empty), FileManager.GetPersistentDataPath("/"));

            // CDNのファイル情報をListに格納する
            ResourceInfoes = JsonMapper.ToObject<List<ResourceInfo>>(resoucesJsonText);
            // nohistorylist maps a name to an integer match type, e.g. {"foo":1} becomes
            // NoHistoryInfo("foo", (EMatchType)1).
            Dictionary<string, int> dict = JsonMapper.ToObject<Dictionary<string, int>>(json.GetObject("nohistorylist").ToString());
            NoHistoryInfoes = new List<NoHistoryInfo>();
            foreach (var pair in dict)
            {
                NoHistoryInfoes.Add(new NoHistoryInfo(pair.Key, (NoHistoryInfo.EMatchType)pair.Value));
            }

            JSONArray notificationsInfo = json.GetArray("notifications");
            // When the array is absent the previous value is kept, not cleared.
            if (notificationsInfo != null) {
                NotificationInfoes = notificationsInfo.ToString();
                Debug.Log("notifications exist");
            } else {
                Debug.Log("notifications not exist");
            }

            JSONObject jsonData = json.GetObject("initialize_chat_sdk");
            // As with notifications, an absent object keeps any earlier value.
            if (jsonData != null) {
                InitalizeChatSdkInfo = JsonMapper.ToObject<InitializeChatSdk>(jsonData.ToString());
            }

            // XXX Androidの描画ハードウェアアクセラレーション有効フラグ
            if (json.ContainsKey("is_hardware_acceleration")) {
                IsHardwareAcceleration = json.GetBoolean("is_hardware_acceleration");
            } else {
                // Defaults to enabled when the server omits the flag.
                IsHardwareAcceleration = true;
            }

            if (json.ContainsKey("is_native_renderer")) {
                IsNativeRenderer = json.GetBoolean("is_native_renderer");
            } else {
                IsNativeRenderer = true;
            }

            // XXX GoogleAnalyticsのサンプリング率の変更
            if (json.ContainsKey("ga_sample_rate")) {
                GASampleRate = json.GetString("ga_sample_rate");
            } else {
                // Default sampling rate, kept as a string like the server value.
                GASampleRate = "100";
            }

           Uid = json.GetString("uid");
           IsLogined = true;
        }

        /// <summary>
        /// 保存しているリソーストタイムスタンプと、Reloginから受け取ったリソーストタイムスタンプを比較し、
        /// リソースが更新されているかを返します。
        /// </summary>
        public bool IsNeedUpdateResources()
        {
            Debug.Log("[resources] [do] IsNeedUpdateResources is ... "+ resourcesTimestamp + " > " + (GetSavedResourcesTimestamp()) + " = " + (resourcesTimestamp > GetSavedResourcesTimestamp()));
            // Strictly greater, so equal timestamps mean no update. With nothing saved, the saved
            // value is -1; even before any login, 0 > -1 is true.
            return resourcesTimestamp > GetSavedResourcesTimestamp();

        }

        /// <summary>
        /// 保存しているタイムスタンプを更新する
        /// </summary>
        public void UpdateSavedResourcesTimestamp()
        {
            Debug.Log("[resouces] [do] UpdateSavedResourcesTimestamp. " + GetSavedResourcesTimestamp() + " -> " + resourcesTimestamp);
            // Stored as text because PlayerPrefs has no double setter; GetSavedResourcesTimestamp
            // parses it back.
            PlayerPrefs.SetString(RESOURCES_TIMESTAMP_PREF_NAME, resourcesTimestamp.ToString());
        }

        /// <summary>
        /// Preferenceからリソースのタイムスタンプを取得する。
        /// </summary>
        public double GetSavedResourcesTimestamp()
        {
            // A null default separates an absent key from a stored empty string.
            string timestampString = PlayerPrefs.GetString(RESOURCES_TIMESTAMP_PREF_NAME, null);
            if (null == timestampString) {
                return -1;
            }

            double timestamp = -1;
            // On failure TryParse sets timestamp to 0, so a corrupt saved value returns 0, not -1.
            if (!Double.TryParse(timestampString, out timestamp)) {
                Debug.LogWarning("resource timestamp save value is invalid, " + timestampString);
            }
            return timestamp;
        }

        /// <summary>
        /// Preferenceにセーブしているタイムスタンプを削除する
        /// </summary>
        public void ClearSavedResourcesTimestamp()
        {
            // Afterwards GetSavedResourcesTimestamp returns -1, so the next check asks for an
            // update for any non-negative server timestamp.
            PlayerPrefs.DeleteKey(RESOURCES_TIMESTAMP_PREF_NAME);
        }
    }
}
