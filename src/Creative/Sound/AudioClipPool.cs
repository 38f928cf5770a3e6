/*
 * Loads audio clips from local file paths through WWW in a coroutine and caches up to capacity of
 * them, newest first, keyed by clip name set to the path. FindOrLoadOne drops empty input and
 * paths already loading, then findOrLoadOne checks the cache, marks the path, downloads, evicts
 * and reports through the callbacks. Awake creates both collections and must run before any
 * request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Creative.Sound
{
    public class AudioClipPool : MonoBehaviour
    {
        /// <summary>
        /// The path is removed again on success or on error, so a failed path can be requested
        /// again.
        /// </summary>
        private List<string> loadingPathList;
        private LinkedList<AudioClip> cachedAudioClips;

        public int capacity = 5;

        private IEnumerator findOrLoadOne(string path, Action<AudioClip> onComplete, Action<string> onError)
        {
            // A hit does not move the clip in the list, so eviction follows load order.
            foreach (AudioClip audioClip in cachedAudioClips)
            {
                if (audioClip.name.Equals(path))
                {
                    onComplete(audioClip);
                    yield break;
                }
            }

            if (loadingPathList.Contains(path))
            {
                // A duplicate request ends here without calling either callback.
                yield break;
            }
            loadingPathList.Add(path);

            string fileURL = "file://" + path;
            WWW wwwObject = new WWW(fileURL);

            yield return wwwObject;

            if (!wwwObject.isDone || !string.IsNullOrEmpty(wwwObject.error))
            {
                string message = wwwObject.error;
                wwwObject.Dispose();
                wwwObject = null;

                if (onError != null)
                {
                    onError(message);
                }

                loadingPathList.Remove(path);
                yield break;
            }

            var loadedAudioClip = wwwObject.GetAudioClipCompressed();
            loadedAudioClip.name = path;

            wwwObject.Dispose();
            wwwObject = null;

            // With capacity 5 and five clips cached, the clip at the back is destroyed and removed
            // before the new one goes to the front.
            while (capacity <= cachedAudioClips.Count)
            {
                var terminalNode = cachedAudioClips.Last.Value;
                Destroy(terminalNode);
                cachedAudioClips.Remove(terminalNode);
            }
            cachedAudioClips.AddFirst(loadedAudioClip);
            onComplete(loadedAudioClip);

            loadingPathList.Remove(path);
        }

        public void FindOrLoadOne(string path, Action<AudioClip> onComplete, Action<string> onError = null)
        {
            if (string.IsNullOrEmpty(path) || onComplete == null)
            {
                return;
            }

            if (loadingPathList.Contains(path))
            {
                return;
            }

            StartCoroutine(findOrLoadOne(path, onComplete, onError));
        }

        private void Awake()
        {
            loadingPathList = new List<string>();
            cachedAudioClips = new LinkedList<AudioClip>();
        }
    }
}
