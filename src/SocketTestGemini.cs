/*
 * Development test screen for the socket client. Start configures the identifier manager, fetches
 * a device UUID, creates a connection and takes the client for the /march path. It then opens that
 * client and wires its room and message events to an on-screen log. Buttons join a room and send
 * test messages to the server, to all room members or to one fixed UUID, and the listeners log
 * whatever comes back.
 */
using System;
using System.Collections;
using Boomlagoon.JSON;
using UnityEngine;
using Gemini;
using System.Linq;
using Aries.NativeInterfaces;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// とりあえず開発確認用
/// </summary>
public class SocketTestGemini : MonoBehaviour
{
  public Text                 LogText;
  public SocketClient         marchClient;
  public Toggle               ShowDumpMessageToggle;

	// Use this for initialization
	void Start ()
  {
    LogText.text = string.Empty;
    DaldatraIdentifierConfigManager.SetConfig(new Aries.NativeInterfaces.IdExample.ExampleDaldatraIdConfig());
    DaldatraIdentifierManager.Instance().FetchUUID();
    var socketManager = Aries.Common.SingletonMonoBehaviour<SocketManager>.Instance;
    socketManager.CreateConnection("1", TimeSpan.FromSeconds(30));
    marchClient = socketManager.GetSocketClient("/march");
    // Passed as a method, so the client reads the UUID each time it calls it instead of once here.
    marchClient.GetUniqueUserIdFunc = DaldatraIdentifierManager.Instance().GetUUID;
    marchClient.Open();

    marchClient.OnDumpMessage += (obj) =>
    {
      // The toggle is read as each dump message arrives, so switching it takes effect at once.
      if (ShowDumpMessageToggle.isOn) {
        Debug_Log("[dump_message] " + obj);
      }
    };

    marchClient.OnRoomJoinMe += (arg1, arg2) =>
    {
      Debug_Log(string.Format("join! uuid({0}) / room({1}) / entry_number({2}) / master_client_uuid({3}) / master is me?({4})", arg1, marchClient.JoinedRoomId, marchClient.EntryNumber, marchClient.MasterClientUuid, marchClient.IsMasterClient));
    };

    marchClient.OnRoomJoinMember += (arg1, arg2) =>
    {
      Debug_Log("だれか来たみたいだよ！ : " + arg1);
    };

    marchClient.OnDisconnectMember += (disconnectUUID, arg2) =>
    {
      Debug_Log("disconnect user is " + disconnectUUID);
      // Logs whether this client has become master after another member leaves.
      Debug_Log("マスタークライアント昇格？ " + marchClient.IsMasterClient);
    };

    //general
    marchClient.AddEventListener("received_broadcast_test", (arg1, arg2) =>
    {
      Debug_Log(string.Format("{0} :by {1}", arg2.ToString(), arg1));
    });

    marchClient.AddEventListener("response:initialize_fact" , (arg1, arg2) =>
    {
      Debug_Log(string.Format("{0}がinitialize_factをしました\n{1}", arg1, arg2.ToString()));
    });
  }

  public void JoinButton_OnClicked()
  {
    marchClient.Join("1003");
  }

  public void SendServerButton_OnClicked()
  {
    // Sends the current game time to the initialize_fact URL; a response:initialize_fact event is
    // logged by the listener registered in Start.
    marchClient.EmitServer(GlobalDefine.CreateConnectionUrl("usolo_api/initialize_fact"), Time.time.ToString());
  }

  public void SendBroadcastButton_OnClicked()
  {
    // The Hashtable is converted to a JSON object and sent under the same event name that the
    // received_broadcast_test listener logs.
    marchClient.EmitBroadcast("received_broadcast_test", BoomlagoonJsonUtil.ConvertHashtableToJsonObject(new Hashtable{{"テストキャスト", "ぶろーどきゃすと"}, { "いまなんじ？", Time.time.ToString() }}));
  }

  public void SendUnicastButton_OnClicked()
  {
    marchClient.EmitUnicast(new String[] { "e1e5e377-a31a-4342-9071-d5a4c286c942" }, "received_broadcast_test", BoomlagoonJsonUtil.ConvertHashtableToJsonObject(new Hashtable { { "ゆにきゃすとで送ります", DaldatraIdentifierManager.Instance().GetUUID() + Time.time.ToString() } }));
  }

  private void Debug_Log(string log)
  {
    var currentText = LogText.text;
    Debug.Log(log);
    // Newest entries go on top, each prefixed with the local time, and the text keeps every
    // earlier entry below them.
    LogText.text = "[" + DateTime.Now.ToString() + "] " + log + "\n" + currentText;
  }
}
