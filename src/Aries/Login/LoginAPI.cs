/*
 * Builds login requests as GameObject components. The login protocol comes from
 * LoginConfigManager, and the request body is serialized once at creation. The caller's typed
 * callbacks are wrapped around the request's raw WWW finish and Exception error events.
 */
using System;
using UnityEngine;

namespace Aries.Login
{
    public class LoginAPI : Aries.Http.AppAPIDefaultRequest
    {
        private static LoginAPI createLoginApi<RequestDataT>(string url, RequestDataT reqData)
            where RequestDataT : AbstractLoginRequestBase
        {
            LoginAPI api = new GameObject("LoginAPI").AddComponent<LoginAPI>();
            // LoginConfigManager.SetConfig must have run first; otherwise GetConfig returns null
            // and this line throws.
            api.protocol = LoginConfigManager.GetConfig().GetLoginProtocol();
            // Parenting under the persistent dispatcher keeps the request alive across scene
            // loads, and it creates the dispatcher if it does not exist yet.
            api.transform.parent = Aries.Http.APIDispatcher.Instance.transform;
            api.url = url;
            api.postData = api.protocol.SerializeRequest(reqData);
            return api;
        }

        public static LoginAPI CreateConnection<LoginRequestDataT, LoginResponseDataT>(string url, LoginRequestDataT reqData, Action<LoginResponseDataT> onFinish, Action<LoginConnectionError> onError)
            where LoginRequestDataT : AbstractLoginRequestBase
            where LoginResponseDataT : LoginResponse
        {
            LoginAPI api = createLoginApi<LoginRequestDataT>(url, reqData);
            // The cast throws if the configured login protocol is not an
            // AbstractTelvonexMsgPackProtocol.
            api.onFinish += delegate(WWW obj)
            {
                LoginResponseDataT response = ((Aries.Http.AbstractTelvonexMsgPackProtocol)api.protocol).DeserializeResponse<LoginResponseDataT>(obj);
                onFinish(response);
            };
            api.onError += delegate(Exception e)
            {
                // Every transport failure is mapped to NetworkConnectionError, keeping only the
                // exception message.
                onError(new LoginConnectionError(e.Message, ELoginConnectionError.NetworkConnectionError));
            };
            return api;
        }
    }
}
