/*
 * Demo screen that sets the API, identifier and login configurations. It then issues a login
 * registration and a user status request and appends their results or error codes to a Text. A
 * button handler queues a deck data request and logs its fields.
 */
using System;
using Aries.Login;
using UnityEngine;
using UnityEngine.UI;


public class LoginExampleScene : MonoBehaviour {

	public Text LogText;

	// Use this for initialization
	void Start () {

		// Configs must be set before any request is built, because LoginAPI, UserStatusAPI and
		// URLConnection read them through GetConfig.
		Aries.Http.APIConfigManager.SetConfig(new Aries.Http.APIDefaultConfig());
        Aries.NativeInterfaces.DaldatraIdentifierConfigManager.SetConfig(new Aries.NativeInterfaces.IdExample.ExampleDaldatraIdConfig());
        Aries.Login.LoginConfigManager.SetConfig(new Aries.Login.LoginDefaultConfig());

		LogText.text = string.Empty;

		LogText.text += "Start ログイン開始...\n";


		//ログイン要求
		LoginManager.Instance().RequestLoginRegister(
			"http://game-server.example/api/login/register",
			// 成功時のコールバック関数
			(Aries.Login.LoginResponse obj) =>
		{
			// Only a succeeded response prints identifiers; a failed one adds nothing to the log.
			if (obj.succeeded) {
				LogText.text += "ログイン成功!\n";
				LogText.text += "uuid : " + Aries.NativeInterfaces.DaldatraIdentifierManager.Instance ().GetUUID () +"\n";
				LogText.text += "ttid : " + Aries.NativeInterfaces.DaldatraIdentifierManager.Instance ().GetTTID () +"\n";
				LogText.text += "iid : " + LoginManager.Instance ().GetInstallId () +"\n";
				LogText.text += "sessionId : " + LoginManager.Instance ().GetSessionId () +"\n";
			}
		},
			// 失敗時のコールバック関数
			(LoginConnectionError obj) =>
            {
				//失敗。再試行しても失敗する場合はErrorResponce参照して
				LogText.text += "[通信失敗！]\n";
				// ErrorCode is an enum, so this prints the member name.
				LogText.text += "ErrorCode " + obj.ErrorCode +"\n";
        	}
    	);


		//ステータスを取得する
		//例の場合は、uuidがちゃんと取得できている場合はstatusは100を返す。
		//そしてnewUserは0を返す。
		//これが0,0の場合は、おそらくuuidが取得できていない。
		//サーバー側でも、0,0だと、致命的なエラーでDBに保存できなかったときになる。
		LoginManager.Instance().RequestUserStatus(
			"http://game-server.example/api/login/status?status=100",
			// 成功時のコールバック関数
			(Aries.Login.UserStatusResponse obj) =>
			{
				LogText.text += "ステータス取得成功！!\n";
				LogText.text += "status : " + obj.loginStatus +"\n";
				LogText.text += "banType : " + obj.banType +"\n";
				LogText.text += "isBanUser? : " + LoginManager.Instance().IsBannedUser() +"\n";
				LogText.text += "IsNewUser? : " + LoginManager.Instance().IsNewUser() +"\n";
				LogText.text += "IsLoggedInUser? : " + LoginManager.Instance().IsLoggedInUser() +"\n";
				
			},
			// 失敗時のコールバック関数
			(LoginConnectionError obj) =>
			{
				//失敗。再試行しても失敗する場合はErrorResponce参照して
				LogText.text += "[通信失敗！]\n";
				LogText.text += "ErrorCode " + obj.ErrorCode +"\n";

				// 原因がUUIDの取得失敗だった場合
				if( obj.ErrorCode == ELoginConnectionError.UuidFetchError )
				{
					// The cast assumes errors carrying UuidFetchError are
					// LoginConnectionUuidFetchError instances; a plain LoginConnectionError with
					// that code would throw InvalidCastException.
					LogText.text += "UUIDの取得失敗原因 : " + ((Aries.Login.LoginConnectionUuidFetchError)obj).UuidFetchErrorInfo.ErrorCode +"\n";
					LogText.text += "UUIDの取得失敗原因 : " + ((Aries.Login.LoginConnectionUuidFetchError)obj).UuidFetchErrorInfo.ErrorMessage +"\n";
				}
			}
		);

	}

	void Update(){
	}

	public void GetDeckButton_OnClicked()
	{

		// CreateConnection only builds the request; RegistAPI queues it, and the dispatcher starts
		// it on a later frame.
		Aries.Http.APIClient.RegistAPI(
            Aries.Http.TelvonexMsgPackDataAPI.CreateConnection<Aries.Http.DeckDataReq, Aries.Http.DeckDataRes>("http://game-server.example/api/debug/get_user_deck_list_sample", new Aries.Http.DeckDataReq(1),
            (Aries.Http.DeckDataRes res) =>
        	{
				LogText.text += "deckName ... " + res.deckName + "\n";
        		LogText.text += "userId ... " + res.userId + "\n";
				// Concatenating with an empty string calls the response's ToString.
				LogText.text += ""+ res + "\n" ;
        	},
            (Exception ex) =>
        	{
				Debug.LogError("error ::: " + ex.Message);
        	}, new Aries.Login.TelvonexMsgPackProtocolDefatult()
            )
        );
	}

}
