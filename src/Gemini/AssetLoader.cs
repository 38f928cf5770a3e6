using System;
using System.Collections;
using System.Collections.Generic;
using Aries.FileManager;
using UnityEngine;


namespace Gemini
{
    public class AssetLoader : MonoBehaviour
    {
        static AssetLoader instance;

        public static AssetLoader Instance
        {
            get
            {
                if (instance == null)
                {
                    var newPrefab = new GameObject("AssetLoader");
                    instance = newPrefab.AddComponent<AssetLoader>();
                    DontDestroyOnLoad(newPrefab);
                }
                return instance;
            }
        }

        Dictionary<string, AssetBundle> loadedAssets;

        void Awake()
        {
            instance = this;
            loadedAssets = new Dictionary<string, AssetBundle>();
        }

        public void LoadBundleScene(string sceneName, string[] dependencyPrefabs)
        {
            var sceneBundleName = sceneName.ToLower();
            if (this.loadedAssets.ContainsKey(sceneBundleName))
            {
                Application.LoadLevel(sceneName);
                return;
            }

            Instance.LoadAndCacheBundles(
                dependencyPrefabs,
                delegate(AssetBundle[] obj)
                {
                    StartCoroutine(loadAssetBundle(sceneBundleName,
                        sceneBundle =>
                        {
                            loadedAssets.Add(sceneBundleName, sceneBundle);
                            Application.LoadLevel(sceneName);
                        }));
                });
        }

        public void LoadAndCacheBundles(string[] bundleNames, Action<AssetBundle[]> onCompleted)
        {
            StartCoroutine(loadMultipleAssetBundles(bundleNames, onCompleted));
        }

        // Start a coroutine to load a single bundle with the provided name and callback upon completion
        public void LoadBundle(string bundleName, Action<AssetBundle> onCompleted)
        {
            StartCoroutine(loadAssetBundle(bundleName, onCompleted));
        }

        public AssetBundle SyncLoadBundle(string bundleName)
        {
            return AssetBundle.CreateFromFile(FileManager.GetPersistentDataPath(string.Format("unity_files/asset_bundle/{0}/{1}", GetActiveTargetPlatform(), bundleName)));
        }

        // Primary coroutine controller. Manages the flow of data requests for one/multiple bundles
        IEnumerator loadMultipleAssetBundles(string[] bundleNames, Action<AssetBundle[]> onCompleted)
        {
            // Local list of cached bundles
            var bundleList = new List<AssetBundle>();
            foreach (var bundleName in bundleNames)
            {
                // If the requested bundle name is already cached, use that instance
                if (this.loadedAssets.ContainsKey(bundleName))
                {
                    bundleList.Add(loadedAssets[bundleName]);
                    continue;
                }
                // Otherwise, start a coroutine to load the bundle with the provided name and yield until it's finished
                yield return StartCoroutine(loadAssetBundle(bundleName, delegate(AssetBundle targetBundle)
                {
                    this.loadedAssets.Add(bundleName, targetBundle);
                    bundleList.Add(targetBundle);
                }));
            }

            // All bundles successfully loaded, invoking completion callback
            onCompleted(bundleList.ToArray());
        }

        // Waits for a call to return the bundle at the given URL, then performs return task on the loaded bundle
        IEnumerator loadAssetBundle(string bundleName, Action<AssetBundle> onCompleted)
        {
            var loadPath = "file://" + FileManager.GetPersistentDataPath(string.Format("unity_files/asset_bundle/{0}/{1}", GetActiveTargetPlatform(), bundleName));
            using (var w = new WWW(loadPath))
            {
                yield return w;
                // error check
                if (w.error != null)
                {
                    Debug.LogError(w.error);
                }
                onCompleted(w.assetBundle);
                yield return null;
            }
        }

        public GameObject GetAsset(string category, string name, bool isLogError = true)
        {
            var asset = loadedAssets[category].LoadAsset<GameObject>(name);
            if (asset == null)
            {
                if(isLogError) Debug.LogError(string.Format("asset bundle({0})にname({1})のObjectはありませんでした", category, name));
                return null;
            }
            return asset;
        }

        public void DisposeLoadedAsset(string category)
        {
            if (this.loadedAssets.ContainsKey(category) == false)
            {
                return;
            }
            this.loadedAssets[category].Unload(false);
            this.loadedAssets.Remove(category);
        }

        public AssetBundle GetLoadedAssetBundle(string category)
        {
            if (this.loadedAssets.ContainsKey(category) == false)
            {
                Debug.LogError(string.Format("not loaded asset category{0}", category));
                return null;
            }
            return loadedAssets[category];
        }

        public static string GetActiveTargetPlatform()
        {
#if UNITY_IPHONE
            return "iOS";
#endif
            return "Android";
        }
    }
}
