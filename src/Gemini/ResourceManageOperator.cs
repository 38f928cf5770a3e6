/*
 * Downloads server resources that are newer than their local copies into persistent storage, one
 * at a time inside a coroutine. SetResourceList must run first to build the request targets.
 * Callers then register finish, progress and error handlers and call StartDownloadProceccess. Each
 * file is written under its source path, and a compressed file is decompressed and its archive
 * deleted. Targets keep their done flag between passes, so a pass restarted after an error or an
 * abort fetches only what is still missing.
 */
using Aries.Common;
using Aries.FileManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Gemini.Structure;
using Random = UnityEngine.Random;

namespace Gemini
{
    public class ResourceManageOperator : MonoBehaviour
    {
        RequestTarget[] requestTargets;
        IEnumerator coroutineTask;
        event Action OnFinish;
        event Action<double, double> OnProgress;
        event Action<string> OnError;

        /// <summary>
        /// This is how many seconds one request may take, measured with Time.time. Past it, the
        /// whole pass stops with an error.
        /// </summary>
        readonly float RESOURCE_DOWNLOAD_TIMEOUT_SEC = 30;

        public void SetResourceList(List<ResourceInfo> resourceInfoes)
        {
            var validate = new List<RequestTarget>();

            foreach (var resourceInfo in resourceInfoes)
            {
                // A resource is skipped when its server timestamp is not newer than the local
                // file's: server 100 against local 120 is skipped, while server 150 is queued.
                if (resourceInfo.timestamp <= FileManager.GetTimeStamp(FileManager.GetPersistentDataPath(resourceInfo.source)))
                    continue;
                // A compressed source is deleted once it is decompressed, so the decompressed
                // file's timestamp is checked as well.
                if (resourceInfo.source.EndsWith(GZipUtil.EXT) && resourceInfo.timestamp <= FileManager.GetTimeStamp(FileManager.GetPersistentDataPath(resourceInfo.source.Replace(GZipUtil.EXT, string.Empty))))
                    continue;

                // Without a download domain in the login data, the URL comes from the global
                // builder; otherwise it is plain http on that domain followed by the source path.
                var request = new RequestTarget();
                // ローカルバージョンがサーバーバージョンより古い場合ダウンロード対象として追加
                if (SingletonMonoBehaviour<LoginDataStore>.Instance.ResourceDownloadDomain == null)
                {
                    request.RequestUrl = GlobalDefine.CreateResourceDownloadUrl(resourceInfo.source);
                }
                else
                {
                    request.RequestUrl = string.Format("http://{0}{1}",
                        SingletonMonoBehaviour<LoginDataStore>.Instance.ResourceDownloadDomain, resourceInfo.source);
                }
                request.SavePath = resourceInfo.source;
                request.IsDone = false;
                validate.Add(request);
            }

            requestTargets = validate.ToArray();
        }

        public void AddOnFinishAction(Action finishAction)
        {
            OnFinish += finishAction;
        }

        public void AddOnProgressAction(Action<double, double> progressAction)
        {
            OnProgress += progressAction;
        }

        public void AddOnErrorAction(Action<string> errorAction)
        {
            OnError += errorAction;
        }

        public void StartDownloadProceccess()
        {
            // Each call starts a new pass over the same targets, and targets already marked done
            // are skipped.
            coroutineTask = DownloadProccess();
            StartCoroutine(coroutineTask);
        }

        public void CallFinishHandlers()
        {
            // The finish event is invoked with no null check, so at least one finish handler must
            // be registered before calling this.
            OnFinish();
        }

        public void AbortDownloadProceccess()
        {
            // This stops the pass without any callback; targets already written stay marked done.
            StopAllCoroutines();
        }

        IEnumerator DownloadProccess()
        {
            if (requestTargets == null)
            {
                Debug.LogError("not setuped request targets.");
                yield break;
            }

            double length = requestTargets.Length;
            double counter = 0;
            // One User-Agent header is built per pass and sent with every request.
            var userAgent = WWWClient.GetUserAgent();
            var headers = new Dictionary<string, string>();
            headers.Add("User-Agent", userAgent);
            for (int i = 0; i < length; i++)
            {
                if (!requestTargets[i].IsDone)
                {
                    WWW requestor = new WWW(requestTargets[i].RequestUrl, null, headers);
                    var start = Time.time;
                    // The request is polled once per frame until it completes or the timeout
                    // elapses. A timeout reports through OnError and ends the pass without
                    // OnFinish.
                    while (!requestor.isDone)
                    {
                        if (Time.time - start >= RESOURCE_DOWNLOAD_TIMEOUT_SEC)
                        {
                            if (OnError != null)
                            {
                                OnError(requestTargets[i].RequestUrl + ": is timeouted");
                            }
                            yield break;
                        }
                        yield return null;
                    }

                    // A request error also ends the pass, so later targets are not attempted.
                    if (requestor.error != null)
                    {
                        if (OnError != null)
                        {
                            OnError("[request error]" + requestTargets[i].RequestUrl + " : " + requestor.error);
                        }
                        yield break;
                    }

                    // The bytes are saved under the same relative path that the timestamp check in
                    // SetResourceList reads.
                    FileManager.WriteBinary(FileManager.GetPersistentDataPath(requestTargets[i].SavePath), requestor.bytes);

                    if (requestTargets[i].SavePath.EndsWith(GZipUtil.EXT))
                    {
                        DecompressAssetBundle(FileManager.GetPersistentDataPath(requestTargets[i].SavePath));
                    }
                    // A target is marked done only after its file is written and decompressed, so
                    // a target that failed is retried on the next pass.
                    requestTargets[i].IsDone = true;
                }
                // The counter also advances for targets skipped as done, so with 4 targets the
                // last report is (4, 4).
                counter++;
                if (OnProgress != null)
                {
                    OnProgress(counter, length);
                }
            }

            GC.Collect();
            // Finish runs only when every target got through this pass.
            if (OnFinish != null)
            {
                OnFinish();
            }
        }

        public static void RemoveAllResources()
        {
            FileManager.DeleteAllFilesInDirectory(FileManager.GetPersistentDataPath(string.Empty));
        }

        public static void DecompressAssetBundle(string targetPath)
        {
            if (!targetPath.EndsWith(GZipUtil.EXT))
            {
                return;
            }

            // String.Replace strips every occurrence of EXT, not just the trailing one, to name
            // the output file.
            string outputPath = targetPath.Replace(GZipUtil.EXT, string.Empty);
            GZipUtil.Decomporess(targetPath, outputPath);
            // The compressed file is removed once its decompressed copy exists.
            File.Delete(targetPath);
        }
    }
}
