/*
 * Keeps one observer that survives scene loads and runs a chain of memory-warning callbacks
 * whenever InvokeMemoryWarning is called. The Instance getter creates the host object on first
 * use. Start adds a default handler that unloads unused assets and forces a garbage collection.
 * Callers add or remove their own actions on the same single delegate chain.
 */
using System;
using UnityEngine;


namespace Gemini
{
    public class MemoryWarningObserver : MonoBehaviour
    {
        // MemoryWarningObserver インスタンス
        static private MemoryWarningObserver instance;

        // シーンをまたいで利用するため、
        // ライフサイクルに応じたコールバックは基本的にはDefaultアクションで処理する
        Action onReceivedMemoryWarning;

        static public MemoryWarningObserver Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }

                // インスタンス生成
                var obj = new GameObject("MemoryWarningObserver");
                DontDestroyOnLoad(obj);
                instance = obj.AddComponent<MemoryWarningObserver>();
                return instance;
            }
        }

        void Start()
        {
            // This runs in Start, not in the getter, so actions added before the first frame run
            // after this default.
            AddAction_OnReceivedMemoryWarning(DefaultOnReceivedMemoryWarning);
        }

        // 監視を開始する
        public void StartObserve()
        {
        }

        // メモリー不足を受信したら、登録されているコールバックを投げる
        public void InvokeMemoryWarning(string message)
        {
            Debug.LogWarning("InvokeMemoryWarning");
            if (onReceivedMemoryWarning != null)
            {
                onReceivedMemoryWarning();
            }
        }

        // メモリー不足のデフォルトコールバック
        public void DefaultOnReceivedMemoryWarning()
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        // メモリー不足コールバック追加
        public void AddAction_OnReceivedMemoryWarning(Action warningReceiveAction)
        {
            if (onReceivedMemoryWarning == null)
            {
                onReceivedMemoryWarning = warningReceiveAction;
            }
            else
            {
                // 新規追加アクションを後ろに回す
                var oldAction = onReceivedMemoryWarning;
                // New actions are prepended, so adding A and then B runs B first, then A.
                onReceivedMemoryWarning = warningReceiveAction;
                onReceivedMemoryWarning += oldAction;
            }
        }

        // メモリー不足コールバック削除
        public void RemoveAction_OnReceivedMemoryWarning(Action targetReceiveAction)
        {
            // Delegate removal drops one matching entry; an action that is not in the chain leaves
            // the chain unchanged.
            onReceivedMemoryWarning -= targetReceiveAction;
        }
    }
}
