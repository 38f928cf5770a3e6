using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace SingleCampaign
{
    public class GetImageFromWeb : MonoBehaviour
    {

        public WWWClient HTTPClient;
        string host;

        // Use this for initialization
        void Start()
        {

        }
        void Awake()
        {
            // The host is read once here, and every skill icon URL is built from it.
            host = Gemini.GlobalDefine.GetApiServerDomain();
            this.HTTPClient = new WWWClient(host, string.Empty, string.Empty);

            Debug.Log(host);
        }
        // Update is called once per frame
        void Update()
        {

        }
        public void GetSkillIcon(GameObject icon, string icon_id)
        {
            StartCoroutine(skillIconReceiver(icon, icon_id));
        }

        private IEnumerator skillIconReceiver(GameObject icon, string icon_id)
        {
            var url = "http://" + host + "/img/uskill/" + icon_id;
            // The sprite's name is set to the download URL further down, which is what lets this
            // check recognise an icon already loaded from the same link.
            var iconImage = NullSafeUtil.GetComponent<Image>(icon, false);
            //リンク先が同じ場合は、ダウンロードを行わない
            if (iconImage != null && iconImage.sprite != null && iconImage.sprite.name == url)
            {
                yield break;
            }

            using (var _container = HTTPClient.CreateContainer(url, true))
            {
                yield return StartCoroutine(_container.WaitForResponse());
                WWW _data = _container.GetWWW();

                var jpg = _data.texture;
                Debug.Log(jpg.height);
                // The sprite covers the whole downloaded texture with a bottom-left pivot at 600
                // pixels per unit.
                var skill_icon = Sprite.Create(jpg, new Rect(0, 0, jpg.width, jpg.height), new Vector2(0, 0), 600);
                Debug.Log(_data.url);
                icon.GetComponent<Image>().sprite = skill_icon;
                // The skip check at the top matches only if this stored url string equals the URL
                // built from host and icon_id.
                icon.GetComponent<Image>().sprite.name = _data.url;
            }
        }

        public void GetBG(string path, Action<WWW> action)
        {
            path = "file://" + path;
            StartCoroutine(ImgReceiver(path, action));
        }
        private IEnumerator ImgReceiver(string path, Action<WWW> action)
        {
            using (var _container = HTTPClient.CreateContainer(path, true))
            {
                yield return StartCoroutine(_container.WaitForResponse());

                // The callback receives the WWW while the container is still open, and the
                // response is handed over without any error check.
                action(_container.GetWWW());
            }
        }
    }
}
