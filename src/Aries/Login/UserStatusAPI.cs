/*
 * Builds user status requests the same way as login requests: the protocol comes from
 * LoginConfigManager, the body is serialized at creation, and typed callbacks wrap the raw
 * results. The request type only needs to derive from AppReqBase, and the response is decoded
 * through the IProtocol interface without a cast.
 */
using System;
using UnityEngine;

namespace Aries.Login
{
    public class UserStatusAPI : Aries.Http.AppAPIDefaultRequest
    {
        private static UserStatusAPI createUserStatusApi<RequestDataT>(string url, RequestDataT reqData)
            where RequestDataT : Aries.Http.AppReqBase
        {
            UserStatusAPI api = new GameObject("UserStatusAPI").AddComponent<UserStatusAPI>();
            // Throws NullReferenceException if LoginConfigManager.SetConfig has not run.
            api.protocol = LoginConfigManager.GetConfig().GetLoginProtocol();
            api.transform.parent = Aries.Http.APIDispatcher.Instance.transform;
            api.url = url;
            api.postData = api.protocol.SerializeRequest(reqData);
            return api;
        }

        public static UserStatusAPI CreateConnection<UserStatusRequestDataT, UserStatusResponseDataT>(string url, UserStatusRequestDataT requestData, Action<UserStatusResponseDataT> onFinish, Action<LoginConnectionError> onError)
            where UserStatusRequestDataT : Aries.Http.AppReqBase
            where UserStatusResponseDataT : UserStatusResponse
        {
            UserStatusAPI api = createUserStatusApi<UserStatusRequestDataT>(url, requestData);
            api.onFinish += delegate(WWW obj)
            {
                UserStatusResponseDataT response = api.protocol.DeserializeResponse<UserStatusResponseDataT>(obj);
                onFinish(response);
            };
            api.onError += delegate(Exception e)
            {
                // Any failure, whatever its cause, becomes NetworkConnectionError carrying the
                // exception's message.
                onError(new LoginConnectionError(e.Message, ELoginConnectionError.NetworkConnectionError));
            };
            return api;
        }
    }
}
