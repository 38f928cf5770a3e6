// Replacement of UniRx's ObservableWWW, written from the game's calls: a subscription really
// fetches the URL and reports the WWW, or its error, to the observer.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public static class ObservableWWW
    {
        public static IObservable<WWW> GetWWW(string url, Dictionary<string, string> headers = null)
        {
            return new Fetch { url = url, headers = headers };
        }

        class Fetch : IObservable<WWW>
        {
            public string url;
            public Dictionary<string, string> headers;

            public IDisposable Subscribe(IObserver<WWW> observer)
            {
                var runner = new GameObject("UniRx.ObservableWWW").AddComponent<Runner>();
                UnityEngine.Object.DontDestroyOnLoad(runner.gameObject);
                runner.StartCoroutine(runner.Run(this, observer));
                return runner;
            }
        }

        class Runner : MonoBehaviour, IDisposable
        {
            public IEnumerator Run(Fetch fetch, IObserver<WWW> observer)
            {
                var www = new WWW(fetch.url, null, fetch.headers ?? new Dictionary<string, string>());
                yield return www;
                if (www.error != null)
                {
                    observer.OnError(new Exception(www.error));
                }
                else
                {
                    observer.OnNext(www);
                    observer.OnCompleted();
                }
                Destroy(gameObject);
            }

            public void Dispose()
            {
                if (this != null) Destroy(gameObject);
            }
        }
    }
}
