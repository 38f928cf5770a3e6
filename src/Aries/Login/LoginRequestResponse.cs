/*
 * Defines the body sent with a login request and the response fields read back.
 * CreateDefaultLoginRequest takes the install ID from LoginManager, encrypts the UUID and TTID
 * from DaldatraIdentifierManager with the given key, and Base64-encodes them without line breaks.
 * It then copies the request URL and the device capabilities from Unity's SystemInfo into the
 * DataMember fields for serialization. LoginManager calls it inside a queued task so the
 * identifiers are read after a UUID fetch, and LoginResponse carries the sessionId that
 * LoginManager stores.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;
using Aries.Http;
using Aries.Http.Util.EncodingUtility;
using Aries.NativeInterfaces;


namespace Aries.Login {
    /// <summary>
    /// ログインリクエストクラス
    /// </summary>
    [DataContract]
    public class LoginRequest : AbstractLoginRequestBase {

        /// <summary>
        /// インストールID
        /// (PlayerPrefsに収めてアプリ再起動しても変わらないようにする)
        /// </summary>
        [DataMember]
        public string iid;

        /// <summary>
        /// ソーシャルID
        /// </summary>
        [DataMember]
        public string socialId;

        /// <summary>
        /// 広告ID
        /// </summary>
        [DataMember]
        public string adId;


        /// <summary>
        /// アプリケーションバージョン
        /// </summary>
        [DataMember]
        public string appVersion;

        /// <summary>
        /// URL構成情報
        /// </summary>
        [DataMember]
        public string urlParam;

        /// <summary>
        /// デバイス機種
        /// </summary>
        [DataMember]
        public string deviceModel;

        /// <summary>
        /// デバイスのオペレーションシステムのタイプ
        /// </summary>
        [DataMember]
        public OsType osType;

        /// <summary>
        /// デバイスのオペレーションシステムのバージョン
        /// </summary>
        [DataMember]
        public string osVersion;

        /// <summary>
        /// 処理系統Id
        /// </summary>
        [DataMember]
        public int graphicsDeviceId;

        /// <summary>
        /// 処理系統ベンダID
        /// </summary>
        [DataMember]
        public int graphicsDeviceVendorId;

        /// <summary>
        /// プロセッサ数
        /// </summary>
        [DataMember]
        public int processorCount;

        /// <summary>
        /// プロセッサのタイプ
        /// </summary>
        [DataMember]
        public string processorType;

        /// <summary>
        /// サポートしている最大のRenderTarget数
        /// </summary>
        [DataMember]
        public int supportedRenderTargetCount;

        /// <summary>
        /// 3Dテクスチャをサポートするかどうか
        /// </summary>
        [DataMember]
        public bool supports3DTextures;

        /// <summary>
        /// 加速度計をサポートするかどうか
        /// </summary>
        [DataMember]
        public bool supportsAccelerometer;

        /// <summary>
        /// ComputeShaderをサポートするかどうか
        /// </summary>
        [DataMember]
        public bool supportsComputeShaders;

        /// <summary>
        /// ジャイロスコープをサポートするかどうか
        /// </summary>
        [DataMember]
        public bool supportsGyroscope;

        /// <summary>
        /// イメージエフェクトをサポートするかどうか
        /// </summary>
        [DataMember]
        public bool supportsImageEffects;

        /// <summary>
        /// スタティックバッチングあるいは、Graphics.DrawMeshのインスタンシングをサポートしているかどうか
        /// </summary>
        [DataMember]
        public bool supportsInstancing;

        /// <summary>
        /// デバイスの位置情報をサポートするかどうか
        /// </summary>
        [DataMember]
        public bool supportsLocationService;

        /// <summary>
        /// RenderTextureをサポートするかどうか
        /// </summary>
        [DataMember]
        public bool supportsRenderTextures;

        /// <summary>
        /// cubemapをサポートするかどうか
        /// </summary>
        [DataMember]
        public bool supportsRenderToCubemap;

        /// <summary>
        /// シャドウをサポートするかどうか
        /// </summary>
        [DataMember]
        public bool supportsShadows;

        /// <summary>
        /// SparseTextureをサポートするかどうか
        /// </summary>
        [DataMember]
        public bool supportsSparseTextures;

        /// <summary>
        /// ステンシルをサポートするかどうか
        /// </summary>
        [DataMember]
        public int supportsStencil;

        /// <summary>
        /// バイブレーションをサポートするかどうか
        /// </summary>
        [DataMember]
        public bool supportsVibration;



        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LoginRequest() {
        }


        /// <summary>
        /// リクエスト値のデフォルト設定
        /// </summary>
        public static LoginRequest CreateDefaultLoginRequest(string url, string cryptKey) {
            // A new request is built on every call, and every field declared in this class is
            // assigned below. Calling LoginManager.Instance() for the install ID creates the
            // manager, and starts its UUID fetch, if none exists yet.
            LoginRequest requestBody = new LoginRequest();

            // インストールIDを取得
            requestBody.iid = LoginManager.Instance().GetInstallId();

            // rsaキー文字列でくるむ
            byte[] encryptedValue =
                Crypto.Encrypt(cryptKey,
                               DaldatraIdentifierManager.Instance().GetUUID());
            // くるんだバイナリをStringにするためにbase64に変換
            requestBody.socialId = Base64.Encode(encryptedValue, Base64FormattingOptions.None);


            // rsaキー文字列でくるむ
            encryptedValue =
                Crypto.Encrypt(cryptKey,
                               DaldatraIdentifierManager.Instance().GetTTID());
            // くるんだバイナリをStringにするためにbase64に変換
            requestBody.adId = Base64.Encode(encryptedValue, Base64FormattingOptions.None);


            // The same url LoginManager sends the request to is also written into the body.
            requestBody.urlParam = url;

            // バージョン取得はコルーチンじゃないと危ないので
            // 外部から設定することにした
            requestBody.appVersion = "1.0";

            // The device fields below are read fresh from SystemInfo on each call, so the values
            // reflect the device running the app.
            requestBody.deviceModel = SystemInfo.deviceModel;


            // 端末OS種類
            requestBody.osType = OsType.Android;

            // osVersion holds SystemInfo's full operating system description string, not only a
            // version number.
            requestBody.osVersion = SystemInfo.operatingSystem;
            requestBody.graphicsDeviceId = SystemInfo.graphicsDeviceID;
            requestBody.graphicsDeviceVendorId = SystemInfo.graphicsDeviceVendorID;
            requestBody.processorCount = SystemInfo.processorCount;
            requestBody.processorType = SystemInfo.processorType;

            requestBody.supportedRenderTargetCount = SystemInfo.supportedRenderTargetCount;
            requestBody.supports3DTextures = SystemInfo.supports3DTextures;
            requestBody.supportsAccelerometer = SystemInfo.supportsAccelerometer;
            requestBody.supportsComputeShaders = SystemInfo.supportsComputeShaders;
            requestBody.supportsGyroscope = SystemInfo.supportsGyroscope;
            requestBody.supportsImageEffects = SystemInfo.supportsImageEffects;
            requestBody.supportsInstancing = SystemInfo.supportsInstancing;
            requestBody.supportsLocationService = SystemInfo.supportsLocationService;
            requestBody.supportsRenderTextures = SystemInfo.supportsRenderTextures;
            requestBody.supportsRenderToCubemap = SystemInfo.supportsRenderToCubemap;
            requestBody.supportsShadows = SystemInfo.supportsShadows;

            // Unityによっては、supportsSparseTexturesフィールドが無い場合があるので直接アクセスしない
            try {
                // Reflection lets this compile against Unity versions without the property. Only
                // MissingMemberException is caught, so other reflection exceptions still propagate.
                requestBody.supportsSparseTextures = (bool)typeof(SystemInfo)
                                                     .InvokeMember("supportsSparseTextures",
                                                                   System.Reflection.BindingFlags
                                                                   .GetProperty,
                                                                   null, new SystemInfo(),
                                                                   null);
            } catch (MissingMemberException) {
                // Unity versions without the property report false, the same as a device that
                // lacks sparse texture support.
                requestBody.supportsSparseTextures = false;
            }

            // supportsStencil is an int in SystemInfo and is kept as an int, unlike the boolean
            // flags above.
            requestBody.supportsStencil = SystemInfo.supportsStencil;
            requestBody.supportsVibration = SystemInfo.supportsVibration;

            // LoginManager passes the returned object directly to LoginAPI.CreateConnection.
            return requestBody;
        }
    }

    /// <summary>
    /// ログインレスポンスクラス
    /// </summary>
    public class LoginResponse : AppResBase {
        /// <summary>
        /// Starts false and stays false unless the deserialized response sets it.
        /// </summary>
        [DataMember]
        public bool succeeded = false;

        /// <summary>
        /// アプリケーションセッションID
        /// </summary>
        public string sessionId { get; set; }

        /// <summary>
        /// BANタイプフラグ
        /// </summary>
        public BanType banType { get; set; }
    }
}
