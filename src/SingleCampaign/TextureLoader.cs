/*
 * Loads textures from URLs through a WWWClient and caches them on this component, keyed by each
 * texture's name, which is set to its URL. Cached textures are held in a linked list, newest
 * first, of at most capacity entries. Adding a new texture evicts and destroys from the tail, and
 * a cache hit does not move its entry. A failed decode or empty response yields a shared 2x2
 * transparent texture, which is never cached. LoadTextureAsync, which can be waited on, and
 * LoadTexture, which returns at once, both check the cache before starting the network coroutine
 * on this component, which Awake prepares by creating the client.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Gemini;
using System;

namespace SingleCampaign
{
    public class TextureLoader : MonoBehaviour
    {
        public const int CapacityDefault = 10;

        /// <summary>
        /// The cache limit, applied when a texture is added. Create sets it after AddComponent.
        /// </summary>
        public int capacity = CapacityDefault;

        /// <summary>
        /// Shared by every loader and created lazily on first use. Because it is shared, it must
        /// not be destroyed by a caller.
        /// </summary>
        private static Texture2D invisibleSmallTexture = null;
        private static Sprite invisibleSmallSprite = null;
        private WWWClient httpClient = null;
        private LinkedList<Texture2D> cachedTextureList = null;

        private static Texture2D createInvisibleSmallTexture()
        {
            if (invisibleSmallTexture != null)
            {
                return invisibleSmallTexture;
            }
            // A 2x2 ARGB32 texture without mipmaps. Every pixel is set to Color.clear, and Apply
            // uploads the pixels.
            var texture2d = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            for (int y = 0; y < texture2d.height; y++)
            {
                for (int x = 0; x < texture2d.width; x++)
                {
                    texture2d.SetPixel(x, y, Color.clear);
                }
            }
            texture2d.Apply(false);

            return invisibleSmallTexture = texture2d;
        }

        private static Sprite createInvisibleSmallSprite()
        {
            if(invisibleSmallSprite != null)
            {
                return invisibleSmallSprite;
            }
            var texture2d = InvisibleSmallTexture;
            // The sprite covers the whole placeholder texture and pivots at its center.
            var sprite = Sprite.Create(texture2d, new Rect(0, 0, texture2d.width, texture2d.height), Vector2.one * 0.5f);

            return invisibleSmallSprite = sprite;
        }

        public static Texture2D InvisibleSmallTexture
        {
            get { return createInvisibleSmallTexture(); }
        }

        public static Sprite InvisibleSmallSprite
        {
            get { return createInvisibleSmallSprite(); }
        }

        public static TextureLoader Create(string name = "Gemini.TextureLoader", int capacity = CapacityDefault)
        {
            var obj = new GameObject(name);
            var loader = obj.AddComponent<TextureLoader>();
            loader.capacity = capacity;

            return loader;
        }

        private WWWClient createHttpClient()
        {
            var ipAdress = string.Empty; // 実行
            var path = "/account/login"; // HTTP
            var port = string.Empty; // ポート
            var client = new WWWClient(ipAdress, path, port);

            return client;
        }

        private Texture2D getReducedTexture(WWW response)
        {
            if (response == null || response.bytes == null || response.bytes.Length == 0)
            {
                // Null, empty or undecodable responses return the shared placeholder instead of
                // null, so success callbacks always receive a texture.
                return InvisibleSmallTexture;
            }
            var resTexture = response.textureNonReadable;
            if (resTexture == null)
            {
                return InvisibleSmallTexture;
            }

            // The decoded non-readable texture is used only for its size and is destroyed. The
            // bytes are then decoded again into a new texture, compressed, and made no longer
            // readable by Apply(false, true).
            var texture2d = new Texture2D(resTexture.width, resTexture.height, TextureFormat.ARGB4444, false);
            Texture2D.Destroy(resTexture);
            texture2d.LoadImage(response.bytes);
            texture2d.Compress(false);
            texture2d.Apply(false, true);

            return texture2d;
        }

        /**
         * 非同期でURLから画像を取得する
         */
        private IEnumerator loadTextureFromNetwork(string url, System.Action<Texture2D> onComplete, System.Action<WWW> onError = null)
        {
            if (httpClient == null)
            {
                // Without a client (before Awake), the coroutine ends and calls neither callback.
                yield break;
            }

            var loader = httpClient.CreateContainer(url, true);
            yield return StartCoroutine(loader.WaitForResponse());

            using (var www = loader.GetWWW())
            {
                // A null request, an unfinished request or a non-empty error goes to onError, and
                // onError may receive null. The WWW is disposed when the using block ends, right
                // after the callback returns, so callbacks must not keep it.
                if (www == null || !www.isDone || !string.IsNullOrEmpty(www.error))
                {
                    if (onError != null)
                    {
                        onError(www);
                    }
                }
                else if (onComplete != null)
                {
                    onComplete(getReducedTexture(www));
                }
            }

        }

        /**
         * キャッシュされているテクスチャを見つける
         */
        private Texture2D findCachedTexture(string url)
        {
            // A linear search by name over at most capacity entries. It returns null on a miss and
            // does not reorder the list.
            cachedTextureList = cachedTextureList ?? new LinkedList<Texture2D>();

            foreach (var texture in cachedTextureList)
            {
                if (texture.name.Equals(url))
                {
                    return texture;
                }
            }

            return null;
        }

        /**
         * テクスチャのキャッシュを追加する
         */
        private void addTextureToCache(Texture2D texture)
        {
            cachedTextureList = cachedTextureList ?? new LinkedList<Texture2D>();
            // The shared placeholder is never cached, so a failed URL is requested again on the
            // next load.
            if (texture == invisibleSmallTexture)
            {
                return;
            }

            var foundTexture = findCachedTexture(texture.name);
            if (foundTexture != null)
            {
                return;
            }

            // キャッシュ容量以上の場合、破棄
            while (this.capacity <= cachedTextureList.Count)
            {
                var tmp = cachedTextureList.Last.Value;
                Texture2D.Destroy(tmp);
                cachedTextureList.Remove(tmp);
            }

            // リストの最初に追加
            cachedTextureList.AddFirst(texture);
        }

        /**
         * テクスチャを非同期で読み込む
         */
        public IEnumerator LoadTextureAsync(string url, Action<Texture2D> onLoad, Action<WWW> onError = null)
        {
            // バリデーション
            if (string.IsNullOrEmpty(url) || onLoad == null)
            {
                // An empty URL or a missing onLoad ends the coroutine with no callback at all, not
                // even onError.
                yield break;
            }
            // キャッシュが存在する場合は取り出して終了
            var cachedTexture = findCachedTexture(url);
            if (cachedTexture != null)
            {
                onLoad(cachedTexture);
                yield break;
            }

            // キャッシュが存在しない場合はネットワーク経由で取得する
            yield return StartCoroutine(loadTextureFromNetwork(url, texture =>
            {
                // The URL is written into the texture's name because findCachedTexture matches on
                // it.
                texture.name = url; // obj.nameで判定
                addTextureToCache(texture);
                onLoad(texture);
            }, error =>
                {
                    if (onError != null)
                    {
                        onError(error);
                    }
                }));
        }

        /**
         * テクスチャを非同期で読み込む
         */
        public void LoadTexture(string url, Action<Texture2D> onLoad, Action<WWW> onError = null)
        {

            // バリデーション
            if (string.IsNullOrEmpty(url) || onLoad == null)
            {
                return;
            }

            // キャッシュが存在する場合は取り出して終了
            var cachedTexture = findCachedTexture(url);
            if (cachedTexture != null)
            {
                // A cache hit calls onLoad synchronously, before LoadTexture returns; otherwise
                // onLoad runs later from the coroutine.
                onLoad(cachedTexture);
                return;
            }

            // キャッシュが存在しない場合はネットワーク経由で取得する
            StartCoroutine(loadTextureFromNetwork(url, texture =>
            {
                texture.name = url; // obj.nameで判定
                addTextureToCache(texture);
                onLoad(texture);
            }, error =>
                {
                    if (onError != null)
                    {
                        onError(error);
                    }
                }));
        }

        /// <summary>
        /// Destroys every cached texture, including ones already handed to callers, so those
        /// references become unusable. The placeholder is not in the list and survives.
        /// </summary>
        public void Clear()
        {
            if (cachedTextureList == null || cachedTextureList.Count == 0)
            {
                return;
            }

            foreach (var texture in cachedTextureList)
            {
                if (texture != null)
                {
                    Texture2D.Destroy(texture);
                }
            }

            cachedTextureList.Clear();
        }

        void Awake()
        {
            httpClient = createHttpClient();
            cachedTextureList = new LinkedList<Texture2D>();
        }
    }
}
