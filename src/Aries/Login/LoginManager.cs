/*
 * Coordinates login and user-status requests through one shared manager object. Each request
 * method wraps its API call in a task, queues it, and asks DaldatraIdentifierManager to fetch the
 * UUID. When the fetch reports success, OnSuccessFetchUUID runs every queued task, which builds
 * the connection and hands it to APIClient.RegistAPI; on failure, OnFailFetchUUID gives one
 * UUID-fetch error to each task's error callback instead. Successful responses leave the user
 * status and the session ID in shared fields, which the status queries and the MsgPack protocol
 * read afterwards. An install ID is kept in PlayerPrefs so it survives restarts.
 */
using UnityEngine;
using Aries.NativeInterfaces;
using System.Collections.Generic;
using System;
using Aries.Http;
using Aries.Common;


namespace Aries.Login {

    /// <summary>
    /// ログイン周りの全体的な管理クラス
    /// </summary>
    public class LoginManager : MonoBehaviour {

        /// <summary>
        /// ログイン管理クラスのインスタンス
        /// </summary>
        private static LoginManager instance;

        /// <summary>
        /// セッションID
        /// </summary>
        private string sessionId = null;

        /// <summary>
        /// Set only by a RequestUserStatus success handler and null until one arrives, so
        /// GetUserStatus, IsNewUser, IsLoggedInUser and IsBannedUser may only be called after such
        /// a response.
        /// </summary>
        private UserStatusResponse userStatus = null;

        /// <summary>
        /// APIリクエストを送る前の準備用
        /// </summary>
        private Queue<LoginManagerTask> waitTaskQueue = new Queue<LoginManagerTask>();

        /// <summary>
        /// インストールIDキャッシュ
        /// </summary>
        private string installId = null;


        /// <summary>
        /// 指定URLの通信環境確認を行う。必要に応じてログイン/登録処理を行う。
        /// 結果はコールバックで処理する
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="responseCallback">成功時処理</param>
        /// <param name="errorCallback">失敗時処理</param>
        public void RequestUserStatus(string url,
                                      Action<UserStatusResponse> responseCallback,
                                      Action<LoginConnectionError> errorCallback) {

            // The overloads without request data send a new default AppReqBase and delegate to the
            // two-type-parameter version, which holds the queueing logic.
            RequestUserStatus<AppReqBase, UserStatusResponse>(url,
                                                              new AppReqBase(),
                                                              responseCallback,
                                                              errorCallback);
        }

        /// <summary>
        /// 指定URLの通信環境確認を行う。必要に応じてログイン/登録処理を行う。
        /// 結果はコールバックで処理する
        /// </summary>
        /// <typeparam name="ResponseDataT">レスポンスクラスのデータサブクラス</typeparam>
        /// <param name="url">URL</param>
        /// <param name="responseCallback">成功時処理</param>
        /// <param name="errorCallback">失敗時処理</param>
        public void RequestUserStatus<ResponseDataT>(string url,
                                                     Action<ResponseDataT> responseCallback,
                                                     Action<LoginConnectionError> errorCallback)
                                                     where ResponseDataT : UserStatusResponse {

            // Same as above with a caller-chosen response type; it must derive from
            // UserStatusResponse so the success handler can store it in userStatus.
            RequestUserStatus<AppReqBase, ResponseDataT>(url,
                                                         new AppReqBase(),
                                                         responseCallback,
                                                         errorCallback);
        }

        /// <summary>
        /// 指定URLの通信環境確認を行う。必要に応じてログイン/登録処理を行う。
        /// 結果はコールバックで処理する
        /// </summary>
        /// <typeparam name="RequestDataT">リクエストクラスのデータサブクラス</typeparam>
        /// <param name="url">URL</param>
        /// <param name="requestData">リクエストパラメータ</param>
        /// <param name="responseCallback">成功時処理</param>
        /// <param name="errorCallback">失敗時処理</param>
        public void RequestUserStatus<RequestDataT>(string url, RequestDataT requestData,
                                                    Action<UserStatusResponse> responseCallback,
                                                    Action<LoginConnectionError> errorCallback)
                                                    where RequestDataT : AppReqBase {

            // Fixes the response type to UserStatusResponse while keeping the caller's request
            // data.
            RequestUserStatus<RequestDataT, UserStatusResponse>(url,
                                                                requestData,
                                                                responseCallback,
                                                                errorCallback);
        }

        /// <summary>
        /// 指定URLの通信環境確認を行う。必要に応じてログイン/登録処理を行う。
        /// 結果はコールバックで処理する
        /// </summary>
        /// <typeparam name="UserStatusRequestDataT">リクエストクラスのデータサブクラス</typeparam>
        /// <typeparam name="UserStatusResponseDataT">レスポンスクラスのデータサブクラス</typeparam>
        /// <param name="url">URL</param>
        /// <param name="requestData">リクエストパラメータ</param>
        /// <param name="responseCallback">成功時処理</param>
        /// <param name="errorCallback">失敗時処理</param>
        public void RequestUserStatus<UserStatusRequestDataT, UserStatusResponseDataT>(string url,
                                                                                       UserStatusRequestDataT requestData,
                                                                                       Action<UserStatusResponseDataT> responseCallback,
                                                                                       Action<LoginConnectionError> errorCallback)
                                                                                       where
                                                                                           UserStatusRequestDataT : AppReqBase
                                                                                       where
                                                                                           UserStatusResponseDataT : UserStatusResponse {

            // The connection is not built here; the task waits in the queue until a UUID fetch
            // callback drains it, so the request is sent only after a successful fetch. The task
            // is queued before FetchUUID is called so it is already waiting whenever the callback
            // arrives.
            waitTaskQueue.Enqueue(new LoginManagerTask(
                                      () => {

                    // RegistAPI receives the connection built by UserStatusAPI; the success
                    // handler wraps responseCallback, and errorCallback is passed straight through
                    // for connection errors.
                    APIClient.RegistAPI(
                        UserStatusAPI.CreateConnection(url, requestData, (UserStatusResponseDataT obj) => {
                            // Stored before the caller's callback runs, so code inside
                            // responseCallback can already use IsNewUser, IsLoggedInUser or
                            // GetUserStatus.
                            this.userStatus = obj;
                            responseCallback(obj);
                        },
                                                       errorCallback)
                        );
                },
                                      (LoginConnectionUuidFetchError errInfo) => {
                    // UUID fetch failures reach the same errorCallback as connection errors, as
                    // the LoginConnectionUuidFetchError with code UuidFetchError that
                    // OnFailFetchUUID builds.
                    errorCallback(errInfo);
                }
                                      ));

            // UUIDを再取得して、
            // アプリケーション初期化時にUUIDを取得できていなかったとしても正常に動作するようにする
            DaldatraIdentifierManager.Instance().FetchUUID(this);

        }


        /// <summary>
        /// 指定URLの通信環境確認を行う。必要に応じてログイン/登録処理を行う。
        /// 結果はコールバックで処理する
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="responseCallback">成功時処理</param>
        /// <param name="errorCallback">失敗時処理</param>
        public void RequestLoginRegister(string url,
                                         Action<LoginResponse> responseCallback,
                                         Action<LoginConnectionError> errorCallback) {

            // Delegates with LoginResponse as the response type.
            RequestLoginRegister<LoginResponse>(url, responseCallback, errorCallback);
        }

        /// <summary>
        /// 指定URLの通信環境確認を行う。必要に応じてログイン/登録処理を行う。
        /// 結果はコールバックで処理する
        /// </summary>
        /// <typeparam name="LoginResponseDataT">レスポンスクラスのデータサブクラス</typeparam>
        /// <param name="url">URL</param>
        /// <param name="responseCallback">成功時処理</param>
        /// <param name="errorCallback">失敗時処理</param>
        public void RequestLoginRegister<LoginResponseDataT>(string url,
                                                             Action<LoginResponseDataT> responseCallback,
                                                             Action<LoginConnectionError> errorCallback)
                                                             where LoginResponseDataT : LoginResponse {

            // Same queue-then-fetch pattern as RequestUserStatus, but the default login request is
            // created inside the task, so it is built only after the UUID fetch has succeeded.
            waitTaskQueue.Enqueue(new LoginManagerTask(
                                      () => {

                    // CreateDefaultLoginRequest reads the UUID and TTID and encrypts them with the
                    // crypt key from APIConfigManager; because this runs inside the task, those
                    // reads happen after the fetch callback rather than when the request method
                    // was called.
                    APIClient.RegistAPI(
                        LoginAPI.CreateConnection<LoginRequest, LoginResponseDataT>(url,
                                                                                    LoginRequest.CreateDefaultLoginRequest(
                                                                                        url,
                                                                                        APIConfigManager.GetConfig()
                                                                                                        .GetCryptKey()),
                                                                                    (LoginResponseDataT responseData) => {
                            // The session ID is saved before responseCallback, so GetSessionId
                            // called inside the callback and any later request already see the new
                            // value. A response whose sessionId is null leaves HasSessionId false.
                            this.sessionId = responseData.sessionId;
                            responseCallback(responseData);
                        },
                                                                                    errorCallback)
                        );
                },
                                      (LoginConnectionUuidFetchError errInfo) => {
                    errorCallback(errInfo);
                }
                                      ));

            // UUIDを再取得して、
            // アプリケーション初期化時にUUIDを取得できていなかったとしても正常に動作するようにする
            DaldatraIdentifierManager.Instance().FetchUUID(this);
        }


        /// <summary>
        /// 指定URLの通信環境確認を行う。必要に応じてログイン/登録処理を行う。
        /// 結果はコールバックで処理する
        /// </summary>
        /// <typeparam name="LoginRequestDataT">リクエストクラスのデータサブクラス</typeparam>
        /// <param name="url">URL</param>
        /// <param name="requestData">リクエストパラメータ</param>
        /// <param name="responseCallback">成功時処理</param>
        /// <param name="errorCallback">失敗時処理</param>
        public void RequestLoginRegister<LoginRequestDataT>(string url,
                                                            LoginRequestDataT requestData,
                                                            Action<LoginResponse> responseCallback,
                                                            Action<LoginConnectionError> errorCallback)
                                                            where LoginRequestDataT : AbstractLoginRequestBase {

            // The ready-made request is wrapped in a lambda so it can share the deferred-creation
            // overload; unlike the default request, this object is built by the caller now, not
            // after the fetch.
            RequestLoginRegister<LoginRequestDataT, LoginResponse>(url,
                                                                   () => {
                return requestData;
            },
                                                                   responseCallback,
                                                                   errorCallback);
        }


        /// <summary>
        /// 指定URLの通信環境確認を行う。必要に応じてログイン/登録処理を行う。
        /// 結果はコールバックで処理する
        /// </summary>
        /// <typeparam name="LoginRequestDataT">リクエストクラスのデータサブクラス</typeparam>
        /// <param name="url">URL</param>
        /// <param name="createRequestDataFunc">
        /// リクエストパラメータを作成する関数。遅延後に実行される
        /// </param>
        /// <param name="responseCallback">成功時処理</param>
        /// <param name="errorCallback">失敗時処理</param>
        public void RequestLoginRegister<LoginRequestDataT>(string url,
                                                            Func<LoginRequestDataT> createRequestDataFunc,
                                                            Action<LoginResponse> responseCallback,
                                                            Action<LoginConnectionError> errorCallback)
                                                            where LoginRequestDataT : AbstractLoginRequestBase {

            // Delegates with LoginResponse as the response type.
            RequestLoginRegister<LoginRequestDataT, LoginResponse>(url,
                                                                   createRequestDataFunc,
                                                                   responseCallback,
                                                                   errorCallback);
        }

        /// <summary>
        /// 指定URLの通信環境確認を行う。必要に応じてログイン/登録処理を行う。
        /// 結果はコールバックで処理する
        /// </summary>
        /// <typeparam name="LoginRequestDataT">リクエストクラスのデータサブクラス</typeparam>
        /// <typeparam name="LoginResponseDataT">レスポンスクラスのデータサブクラス</typeparam>
        /// <param name="url">URL</param>
        /// <param name="createRequestDataFunc">
        /// リクエストパラメータを作成する関数。遅延後に実行される
        /// </param>
        /// <param name="responseCallback">成功時処理</param>
        /// <param name="errorCallback">失敗時処理</param>
        public void RequestLoginRegister<LoginRequestDataT, LoginResponseDataT>(string url,
                                                                                Func<LoginRequestDataT> createRequestDataFunc,
                                                                                Action<LoginResponseDataT> responseCallback,
                                                                                Action<LoginConnectionError> errorCallback)
                                                                                where
                                                                                    LoginRequestDataT : AbstractLoginRequestBase
                                                                                where
                                                                                    LoginResponseDataT : LoginResponse {

            // Core deferred login: createRequestDataFunc is invoked only when the task runs after
            // a successful UUID fetch, and not at all when the fetch fails.
            waitTaskQueue.Enqueue(new LoginManagerTask(
                                      () => {

                    APIClient.RegistAPI(
                        LoginAPI
                        .CreateConnection<LoginRequestDataT,
                                LoginResponseDataT>(url,
                                                    createRequestDataFunc.Invoke(),
                                                    (LoginResponseDataT responseData) => {
                            // Same order as the default login: store sessionId first, then call
                            // back.
                            this.sessionId = responseData.sessionId;
                            responseCallback(responseData);
                        },
                                                    errorCallback)
                        );
                },
                                      (LoginConnectionUuidFetchError errInfo) => {
                    errorCallback(errInfo);
                }
                                      ));

            // UUIDを再取得して、
            // アプリケーション初期化時にUUIDを取得できていなかったとしても正常に動作するようにする
            DaldatraIdentifierManager.Instance().FetchUUID(this);
        }


        /// <summary>
        /// 指定URLの通信環境確認を行う。必要に応じてログイン/登録処理を行う。
        /// 結果はコールバックで処理する
        /// </summary>
        /// <param name="createRequestApiFunc">リクエスト用LoginAPIを作成する関数。遅延後に実行される</param>
        /// <param name="errorCallback">失敗時処理</param>
        public void RequestLoginRegister(Func<LoginAPI> createRequestApiFunc,
                                         Action<LoginConnectionError> errorCallback) {

            // Here the whole LoginAPI comes from the caller, so this manager attaches no response
            // handler and does not update sessionId; errorCallback sees only UUID fetch failures.
            waitTaskQueue.Enqueue(new LoginManagerTask(() => {

                    // createRequestApiFunc runs once for this task, after the fetch callback.
                    APIClient.RegistAPI(createRequestApiFunc.Invoke());

                },
                                      (LoginConnectionUuidFetchError errInfo) => {
                    errorCallback(errInfo);
                }
                                      ));

            // UUIDを再取得して、
            // アプリケーション初期化時にUUIDを取得できていなかったとしても正常に動作するようにする
            DaldatraIdentifierManager.Instance().FetchUUID(this);
        }


        /// <summary>
        /// アカウント状態を取得
        /// </summary>
        public EUserStatus GetUserStatus() {
            // Throws NullReferenceException if no RequestUserStatus response has been stored yet.
            return userStatus.loginStatus;
        }


        /// <summary>
        /// セッションIDを持っているかどうか
        /// </summary>
        public bool HasSessionId() {
            // True after a login response or SetSessionId call with a non-null value; passing null
            // to SetSessionId makes it false again.
            return sessionId != null;
        }

        /// <summary>
        /// セッションIDを取得
        /// </summary>
        public string GetSessionId() {
            return sessionId;
        }

        /// <summary>
        /// セッションIDを設定
        /// </summary>
        public void SetSessionId(string session_id) {
            // Lets callers set or clear the session ID outside the login flow, for example after a
            // request sent through the LoginAPI overload, which does not store one.
            sessionId = session_id;
        }


        /// <summary>
        /// 新規ユーザーかどうか
        /// </summary>
        public bool IsNewUser() {
            // Each status check compares the stored loginStatus with one EUserStatus value; if it
            // matches none of these three, all three checks return false.
            return userStatus.loginStatus == EUserStatus.NewUserStatus;
        }


        /// <summary>
        /// ログイン済みユーザーかどうか
        /// </summary>
        public bool IsLoggedInUser() {
            return userStatus.loginStatus == EUserStatus.NormalUserStatus;
        }

        /// <summary>
        /// バンされてるかどうか
        /// </summary>
        public bool IsBannedUser() {
            return userStatus.loginStatus == EUserStatus.BannedUserStatus;
        }


        /// <summary>
        /// インストールIDを取得
        /// </summary>
        public string GetInstallId() {
            // The first call loads or creates the ID; later calls return the cached field without
            // touching PlayerPrefs.
            if (installId != null) {
                return installId;
            }

            installId = PlayerPrefs.GetString("Aries.Login.InstallIdentifier");
            // PlayerPrefs returns an empty string for a missing key, so an empty value means
            // nothing has been stored yet. A new random GUID in 36-character hyphenated form is
            // then created and saved under the same key, and the next launch reads it back.
            if ((installId == null) ||
                (installId.Length <= 0)) {

                installId = Guid.NewGuid().ToString();
                PlayerPrefs.SetString("Aries.Login.InstallIdentifier", installId);
            }

            return installId;
        }


        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        /// <returns>インスタンス</returns>
        public static LoginManager Instance() {
            // Lazy singleton: the first call creates a GameObject carrying this component, and
            // later calls return that same component.
            if (instance != null) {
                return instance;
            }

            instance = new GameObject("LoginManager").AddComponent<LoginManager>();

            // Parenting under the AriesRootObject keeps the manager in that object's hierarchy, so
            // it is destroyed along with it.
            instance.transform.parent = AriesRootObject.Instance().gameObject.transform;
            // Starts a UUID fetch right away; the queue is empty at this point, so this fetch's
            // callback only logs on success and returns early on failure.
            DaldatraIdentifierManager.Instance().FetchUUID(instance);

            return instance;
        }


        /// <summary>
        /// UUID取得完了コールバック
        /// </summary>
        public void OnSuccessFetchUUID(DaldatraIdentifierManager sender) {

            // Logs the fetched UUID and TTID before running the queued tasks.
            Debug.Log("取得完了 UUID = " + sender.GetUUID() +
                      " \n TTID = " + sender.GetTTID());

            if (waitTaskQueue == null) {
                return;
            }

            // Drains every task queued so far, in the order the requests were made. Two requests
            // made before the fetch returns are both sent here, and any later fetch callback finds
            // the queue empty.
            while (waitTaskQueue.Count > 0) {
                LoginManagerTask task = waitTaskQueue.Dequeue();
                task.OnReady();
            }
        }

        /// <summary>
        /// UUID取得失敗コールバック
        /// </summary>
        public void OnFailFetchUUID(DaldatraIdentifierFetchErrorInfo uuidErrorInfo) {

            // With no waiting tasks nothing is reported, so a failure of the fetch started by
            // Instance produces no error here.
            if ((waitTaskQueue == null) ||
                (waitTaskQueue.Count <= 0)) {

                return;
            }

            // One error object is shared by every waiting task; its first argument is null and the
            // fetch error details travel in the third.
            LoginConnectionUuidFetchError errInfo =
                new LoginConnectionUuidFetchError(null,
                                                  ELoginConnectionError.UuidFetchError,
                                                  uuidErrorInfo);

            // Each waiting task receives the error and is removed, so a later successful fetch
            // does not send these requests.
            while (waitTaskQueue.Count > 0) {
                LoginManagerTask task = waitTaskQueue.Dequeue();
                task.OnError(errInfo);
            }
        }


        /// <summary>
        /// ログインマネージャタスクキューに積まれるリッスンクラス
        /// </summary>
        private class LoginManagerTask {

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="readyCallback">ログインマネージャ処理後に積まれたタスク側処理</param>
            /// <param name="errorCallback">エラー時処理</param>
            public LoginManagerTask(Action readyCallback,
                                    Action<LoginConnectionUuidFetchError> errorCallback) {

                // OnReady sends the request and OnError reports a UUID fetch failure; a fetch
                // callback that dequeues the task calls exactly one of them.
                this.OnReady = readyCallback;
                this.OnError = errorCallback;
            }

            /// <summary>
            /// ログインマネージャ処理後に積まれた処理
            /// </summary>
            public Action OnReady {
                get;
                set;
            }

            /// <summary>
            /// エラー時処理
            /// </summary>
            public Action<LoginConnectionUuidFetchError> OnError {
                get;
                set;
            }
        }
    }

}
