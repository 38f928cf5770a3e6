/*
 * Keeps one Socket.IO manager for the reflector server and a cache of SocketClient objects, one
 * per namespace. CreateConnection must run first, since each new client is built on whatever
 * Manager holds at that moment. Calling CreateConnection again replaces Manager, while cached
 * clients keep the manager they were built with until they are released.
 */
using System;
using System.Collections.Generic;
using Aries.Common;
using Aries.GameDefine;
using BestHTTP.SocketIO;
using UnityEngine;


namespace Gemini
{
    public class SocketManager : SingletonMonoBehaviour<SocketManager>
    {
        public const double DEFAULT_TIMEOUT_SEC = 30;

        // dispose の仕様が安定するまで一時的に保持
        private Dictionary<string, SocketClient> socketClientsDictionary;

        public SocketManager()
        {
            socketClientsDictionary = new Dictionary<string, SocketClient>();
        }
        
        public BestHTTP.SocketIO.SocketManager Manager { get; private set; }

        public void CreateConnection(string roomId, TimeSpan timeout)
        {
            // 下記接続ごとに SocketOptions の初期化、 SocketManager の生成、
            // SocketClient の生成(下記で自動生成)を行っている
            // CreateConnection で接続 -> GetConnection で該当 NameSpace への SocketClient を受け取る

            var socketOptions = new SocketOptions();
            socketOptions.Timeout = timeout;

            // The server URL depends on the room id, and each call builds a new manager for it.
            var serverUrl = GlobalDefine.GetReflectorServerUrl(roomId);

            Manager = new BestHTTP.SocketIO.SocketManager(new Uri(serverUrl), socketOptions);
            Debug.Log("reflector connection url ... " + serverUrl);
        }

        // NameSpace は、 GeminiManager.NameSpaceTypes に定義した種類を使用すること
        public SocketClient GetSocketClient(string nameSpace)
        {
            if (nameSpace == null)
            {
                // A null namespace maps to the root "/", so null and "/" share one cached client.
                nameSpace = "/";
            }

            // 生成済みのインスタンスを取得
            if (this.socketClientsDictionary.ContainsKey(nameSpace))
            {
                // The cached client is returned even if Manager has been replaced since it was
                // built.
                return this.socketClientsDictionary[nameSpace];
            }

            // 生成したインスタンスを保持して返す
            SocketClient socketClient;
            if (nameSpace == null)
            {
                var defaultName = "/";
                socketClient = new SocketClient(defaultName, Manager);
            }
            else
            {
                socketClient = new SocketClient(nameSpace, Manager);
            }

            this.socketClientsDictionary.Add(nameSpace, socketClient);
            return socketClient;
        }

        public void ReleaseSocketClient(string nameSpace)
        {
            if (!this.socketClientsDictionary.ContainsKey(nameSpace))
            {
                return;
            }
            // Only the cache entry is dropped and the client is not closed, so call Close on it
            // first if its socket should stop.
            this.socketClientsDictionary.Remove(nameSpace);
        }
    }
}
