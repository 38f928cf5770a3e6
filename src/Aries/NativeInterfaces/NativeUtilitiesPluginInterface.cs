/*
 * Exposes Android helper functions to C# as static methods. Each public method forwards to a
 * private one that opens the Java class named in androidPackageName through AndroidJavaClass and
 * calls the static Java method with the matching camel-case name. Most return their value
 * directly; IsRooted and ShowAlert instead pass a GameObject name and a method name so the Java
 * side can report back later. The three size queries read Java longs and narrow them to int.
 */
using System;
using System.Runtime;
using UnityEngine;

namespace Aries.NativeInterfaces {
    /// <summary>
    /// NativeUtilitiesプラグインの機能実装クラス
    /// </summary>
    public class NativeUtilitiesPluginInterface {

        /// <summary>
        /// Fully qualified Java class used by every private helper; it must match the class name in
        /// the Android plugin.
        /// </summary>
        private static readonly String androidPackageName = "jp.co.daldatra.android.aries.nativeutilities.NativeUtil";


        /// <summary>
        /// バージョン名取得
        /// </summary>
        /// <returns>プラグインがインストールされているアプリケーションのバージョン</returns>
        public static String GetVersionName() {
            return _getVersionName();
        }

        /// <summary>
        /// バージョンコード取得
        /// </summary>
        /// <returns>プラグインがインストールされているアプリケーションのバージョンコード</returns>
        public static int GetVersionCode() {
            return _getVersionCode();
        }

        /// <summary>
        /// アプリケーションID取得
        /// </summary>
        /// <returns>プラグインがインストールされているアプリケーションのアプリケーションID</returns>
        public static String GetApplicationPackageName() {
            return _getApplicationPackageName();
        }

        /// <summary>
        /// プラグインのビルド日時を取得
        /// </summary>
        /// <returns>プラグインのビルド日時</returns>
        public static String GetBuildTime() {
            return _getBuildTime();
        }

        /// <summary>
        /// ネットワーク種別
        /// </summary>
        /// <returns>ネットワーク種別</returns>
        public static int GetNetworkStatus() {
            // The status is a raw int from Java, and its meaning is defined on the Java side.
            return _getNetworkStatus();
        }

        /// <summary>
        /// アプリケーション(プラグイン)のメモリ使用量をMbで取得
        /// </summary>
        /// <returns>使用量(Mb)</returns>
        public static int GetUsedMemorySize() {
            return _getUsedMemorySize();
        }

        /// <summary>
        /// システムのメモリ使用量をMbで取得
        /// </summary>
        /// <returns>使用量(Mb)</returns>
        public static int GetSystemMemorySize() {
            return _getSystemMemorySize();
        }

        /// <summary>
        /// フリーストレージ領域を取得
        /// </summary>
        /// <returns>使用量(byte)</returns>
        public static int GetFreeStorageSize() {
            // Returns bytes, not megabytes like the two memory queries above.
            return _getFreeStorageSize();
        }

        /// <summary>
        /// クリップボードにテキストを保存を保存する
        /// </summary>
        /// <param name="text">シェアURL</param>
        public static void SetClipBoard(String text) {
            _setClipBoard(text);
        }

        /// <summary>
        /// スリープモードを禁止する
        /// </summary>
        /// <param name="flag">スリープモード禁止フラグ</param>
        public static void SetSleepModeDisabled(bool flag) {
            _setSleepModeDisabled(flag);
        }

        /// <summary>
        /// ネットワーク設定の取得
        /// </summary>
        /// <returns>ネットワーク設定</returns>
        public static bool IsNetworkConnected() {
            return _isNetworkConnected();
        }


        /// <summary>
        /// アプリケーションIDが一致するアプリケーションがインストールされているかを確認
        /// </summary>
        /// <param name="name">(Androidの場合)アプリケーションパッケージ名</param>
        /// <returns>インストール状態</returns>
        public static bool IsAppInstalled(String name) {
            // The example scene passes an Android package name here.
            return _isAppInstalled(name);
        }

        /// <summary>
        /// サブアカウントの利用判定
        /// </summary>
        /// <returns>サブアカウント利用状態</returns>
        public static bool IsSubAccount() {
            return _isSubAccount();
        }


        /// <summary>
        /// jail_break状態判定
        /// </summary>
        /// <param name="objectName">コールバック先のオブジェクト名</param>
        /// <param name="methodName">非同期処理後のメソッド名</param>
        public static void IsRooted(String objectName, String methodName) {
            // Returns nothing. The Java side is given the target GameObject and method names, and
            // the example scene receives the result later as a string in TestIsRooted.
            _isRooted(objectName, methodName);
        }

        /// <summary>
        /// アラートの表示
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="message">メッセージ</param>
        /// <param name="button">ボタンのキャプション</param>
        /// <param name="objectName">コールバック先のオブジェクト名</param>
        /// <param name="methodName">非同期処理後のメソッド名</param>
        public static void ShowAlert(String title, String message, String button, String objectName,
                                     String methodName) {
            // Single-button form; calls the Java showAlert with five arguments.
            _showAlert(title, message, button, objectName, methodName);
        }

        /// <summary>
        /// アラートの表示
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="message">メッセージ</param>
        /// <param name="negativeButton">ネガティブボタンのキャプション</param>
        /// <param name="positiveButton">ポジティブボタンのキャプション</param>
        /// <param name="obejctName">コールバック先のオブジェクト名</param>
        /// <param name="methodName">非同期処理後のメソッド名</param>
        public static void ShowAlert(String title, String message, String negativeButton,
                                     String positiveButton, String obejctName,
                                     String methodName) {
            // Two-button form; calls the same Java method name with six arguments, and the Java
            // overload is chosen by the number and types of the arguments.
            _showAlert(title, message, negativeButton, positiveButton, obejctName, methodName);
        }

        private static String _getVersionName() {
            // A new AndroidJavaClass is created on every call; these helpers work only in an
            // Android player, where the Java class can be loaded.
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            return jc.CallStatic<String>("getVersionName");
        }

        private static int _getVersionCode() {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            return jc.CallStatic<int>("getVersionCode");
        }

        private static String _getApplicationPackageName() {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            return jc.CallStatic<String>("getApplicationPackageName");
        }

        private static String _getBuildTime() {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            return jc.CallStatic<String>("getBuildTime");
        }

        private static int _getNetworkStatus() {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            return jc.CallStatic<int>("getNetworkStatus");
        }

        private static int _getUsedMemorySize() {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            // The long is cast unchecked, so a value above int.MaxValue would wrap rather than
            // saturate; as megabytes, real values stay far below that limit.
            return (int) jc.CallStatic<Int64>("getUsedMemorySize");
        }

        private static int _getSystemMemorySize() {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            return (int) jc.CallStatic<Int64>("getSystemMemorySize");
        }

        private static int _getFreeStorageSize() {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            // Free storage is in bytes, so values above int.MaxValue (about 2 GB) are capped at
            // int.MaxValue.
            return (int) Math.Min(jc.CallStatic<Int64>("getFreeStorageSize"), int.MaxValue);
        }

        private static void _setClipBoard(String text) {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            // The non-generic CallStatic is used for Java methods that return nothing.
            jc.CallStatic("setClipBoard", text);
        }

        private static void _setSleepModeDisabled(bool flag) {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            jc.CallStatic("setSleepModeDisabled", flag);
        }

        private static bool _isNetworkConnected() {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            return jc.CallStatic<bool>("isNetworkConnected");
        }

        private static bool _isAppInstalled(String packageName) {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            // The package name is passed to Java as a string argument.
            return jc.CallStatic<bool>("isAppInstalled", packageName);
        }

        private static bool _isMannerMode() {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            return jc.CallStatic<bool>("isMannerMode");
        }

        private static bool _isSubAccount() {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            return jc.CallStatic<bool>("isSubAccount");
        }

        private static void _isRooted(String objectName, String methodName) {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            // Starts the check only; the result is delivered later to the named method on
            // objectName.
            jc.CallStatic("isRooted", objectName, methodName);
        }

        private static void _showAlert(String title, String message, String button,
                                       String objectName, String methodName) {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            jc.CallStatic("showAlert", title, message, button, objectName, methodName);
        }

        private static void _showAlert(String title, String message, String negativeButton,
                                       String positiveButton, String objectName,
                                       String methodName) {
            AndroidJavaClass jc = new AndroidJavaClass(androidPackageName);
            jc.CallStatic("showAlert", title, message, negativeButton, positiveButton, objectName,
                          methodName);
        }
    }
}
