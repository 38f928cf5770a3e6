/*
 * Builds and runs the chat stamp panel. SetStamps asks the controller for a list of stamp names,
 * loads each stamp's PNG from persistent storage, and stores the sprites in StampDictionary. It
 * also lays out a clickable grid of four stamps per row under LineUpWrapper and sizes the scroll
 * area. Clicking a stamp plays a tap sound, posts the stamp name through the controller, and
 * records the name in a JSON history kept in PlayerPrefs. DispStamp toggles the panel; each time
 * the panel opens, a "recent" row is rebuilt from that history above the grid. Controller must be
 * assigned before SetStamps runs, and the history row stays empty until SetStamps's callback has
 * filled StampDictionary.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Boomlagoon.JSON;
using System.IO;

namespace SingleCampaign
{
    public class StampManager : MonoBehaviour
    {

        /// <summary>
        /// Upper bound on stored history entries: setStampHistoryToPlayerPrefs trims to three and
        /// then appends one.
        /// </summary>
        private const int STAMP_HISTORY_LENGTH = 4;
        /// <summary>
        /// Used as both the horizontal and the vertical gap between stamps, and as the left and top
        /// inset of the grid.
        /// </summary>
        private const float LEFT_MERGIN = 24.0f;
        private const float TOP_MERGIN = 24.0f;
        /// <summary>
        /// Extra height added below the grid when the scroll area is resized for the history row.
        /// </summary>
        private const float BOTTOM_MERGIN = 100.0f;

        private const string JSON_LIST_PATH = "/stamp_api/stamp_list";

        /// <summary>
        /// STAMP_SIZE is the on-screen size of each stamp object, while STAMP_TEXTURE_SIZE is the
        /// 128-square region of the texture cut into the sprite.
        /// </summary>
        public readonly static Vector2 STAMP_SIZE = new Vector2(130.0f, 130.0f);
        public readonly static Vector2 STAMP_TEXTURE_SIZE = new Vector2(128.0f, 128.0f);
        private static StampManager instance;

        public GameObject Scroll;

        private BehaviourController controller;
        /// <summary>
        /// Height computed by the last successful SetStamps callback. updateStampHistoryArea reads
        /// it to size the scroll area.
        /// </summary>
        private float totalStampLineUpHeight;
        /// <summary>
        /// LineUpWrapper's anchored y as captured at the end of SetStamps. It is the offset the
        /// grid is moved to when the history row is shown, and its absolute value is the extra
        /// scroll height that row needs.
        /// </summary>
        private float historyAreaHeight;
        /// <summary>
        /// Objects built for the history row, kept so the next redraw can destroy them before
        /// building new ones.
        /// </summary>
        private GameObject[] historyStamps;
        public GameObject Wrapper;
        public GameObject RecentlyUsingWrapper;
        public GameObject LineUpWrapper;

        public Dictionary<string, Sprite> StampDictionary;

        public static StampManager Instance
        {
            get{ return instance; }
        }

        void Awake()
        {
            // Instance stays null until some StampManager has run Awake; if several exist, the
            // last one to wake is the one returned.
            instance = this;
        }
        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }


        /*
         * BehaviourController
         */
        public BehaviourController Controller
        {
            // Needed by SetStamps for the list request and by postStamp for sending. Both
            // dereference it without a null check.
            set { controller = value; }
            get { return controller; }
        }

        /// <summary>
        /// Returns null when the dictionary has not been built yet, is empty, or lacks the name;
        /// otherwise it returns the stored sprite.
        /// </summary>
        public Sprite FindStampByName(string name)
        {
            if (null == StampDictionary) { return null; }
            if (StampDictionary.Count <= 0) { return null; }
            if (!StampDictionary.ContainsKey(name)) { return null; }
            return StampDictionary[name];
        }

        /*
         * 画像からTextureの生成
         */
        private Texture2D getStampTextureDataFromLocal(string path)
        {
            // The path is resolved under the persistent data folder. A missing file gives null,
            // and callers treat that as a failed stamp. LoadImage resizes the texture to the
            // image's own dimensions, so the 130-square size given here is only a starting size.
            string fullPath = Aries.FileManager.FileManager.GetPersistentDataPath(path);
            if (!File.Exists(fullPath)) { return null; }
            Texture2D stampTexture = new Texture2D(
                (int)StampManager.STAMP_SIZE.x, 
                (int)StampManager.STAMP_SIZE.y);
            using (FileStream fs = new FileStream(
                fullPath, 
                FileMode.Open, 
                FileAccess.Read))
            {
                BinaryReader reader = new BinaryReader(fs);
                // The whole file is read in one call. For a file over int.MaxValue bytes,
                // Convert.ToInt32 throws.
                byte[] bin = reader.ReadBytes(Convert.ToInt32( reader.BaseStream.Length));
                reader.Close();
                stampTexture.LoadImage(bin);
            }
            return stampTexture;
        }

        public GameObject CreateStampObject(string objectName, Sprite stampSprite, bool hasSendFeature)
        {
            // Anchors and pivot are all placed at the parent's top-left corner, so callers
            // position stamps with positive x to the right and negative y downward. When
            // hasSendFeature is true, the button passes objectName to stamp_OnClick, so objectName
            // has to be the stamp's name.
            GameObject stampObj = new GameObject(objectName);
            Image image = stampObj.AddComponent<Image>();
            image.sprite = stampSprite;
            RectTransform rectTransform = stampObj.GetComponent<RectTransform>();
            rectTransform.sizeDelta = StampManager.STAMP_SIZE;
            rectTransform.anchorMax = new Vector2(0.0f, 1.0f);
            rectTransform.anchorMin = new Vector2(0.0f, 1.0f);
            rectTransform.pivot = new Vector2(0.0f, 1.0f);
            if (hasSendFeature)
            {
                Button button = stampObj.AddComponent<Button>();
                button.targetGraphic = image;
                button.onClick.AddListener( () => { stamp_OnClick(objectName); } );
            }
            return stampObj;
        }

        public void SetStamps()
        {
            // count is the 1-based column of the next stamp in the current row, and line_limit is
            // the number of columns. The asynchronous callback captures and mutates both.
            float count = 1.0f;
            float line_limit = 4.0f;
            controller.SendAsynchonusStampList((JSONArray stampList) =>
                {
                    // A null list logs an error and leaves the dictionary, the grid and the stored
                    // heights exactly as they were.
                    if (null == stampList) { Debug.LogError("/stamp_api/stamp_listが異常です"); return; }
					StampDictionary = new Dictionary<string, Sprite>();
                    // The starting height of 154 equals one LEFT_MERGIN plus one 130-unit row, the
                    // same amount added at each row wrap below.
                    float totalHeight = 154.0f;
                    for (int i = 0; i < stampList.Length; i++)
                    {
                        Debug.Log("stamp list info ... " + stampList[i].Str);
                        string stampName = stampList[i].Str;
                        if (null == stampName) { continue; }

                        Texture2D stampTextureData = getStampTextureDataFromLocal(string.Format("/img/usolo/stamp/{0}.png", stampName));
                        if (null == stampTextureData)
                        {
                            Debug.LogError(stampName + "のtexture生成に失敗しています");
                            continue;
                        }
                        // Float division followed by ceiling gives a 1-based row from the list
                        // index: i = 0..3 gives 1, and i = 4 gives 5 / 4 = 1.25, which becomes 2.
                        double lineNum = Math.Ceiling((double)((i + 1) / line_limit));
                        // For example, column 1 gives x = 24 and column 2 gives 2 * 24 + 130 =
                        // 178. The same formula on the row number gives y = 24 for row 1 and 178
                        // for row 2.
                        float x = count * LEFT_MERGIN + STAMP_SIZE.x * (count - 1.0f);
                        float y = LEFT_MERGIN * (float)lineNum + STAMP_SIZE.y * ((float)lineNum - 1.0f);

                        Sprite stampSprite = Sprite.Create(stampTextureData, new Rect(0.0f, 0.0f, STAMP_TEXTURE_SIZE.x, STAMP_TEXTURE_SIZE.y), new Vector2(0.0f, 1.0f));

                        // If a name appears twice in the list, the later sprite replaces the
                        // earlier one in the dictionary, but both entries still get a grid object.
                        if(StampDictionary.ContainsKey(stampName))
                        {
                            StampDictionary.Remove(stampName);
                        }

                        StampDictionary.Add(stampName, stampSprite);



                        GameObject stampObj = CreateStampObject(stampName, stampSprite, true);
                        stampObj.transform.SetParent(LineUpWrapper.transform);
                        stampObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                        // y is negated because the object is anchored at the top-left corner, so
                        // moving down means a more negative anchored y.
                        stampObj.GetComponent<RectTransform>().anchoredPosition = new Vector3(x, -y, 0);
                        stampObj.transform.localPosition = new Vector3(stampObj.transform.localPosition.x, stampObj.transform.localPosition.y, 0);

                        count++;
                        // After the fourth column, the count resets and one more row is added to
                        // the height. For example, 4 or 5 loaded stamps both leave totalHeight at
                        // 154 + 154 = 308, because the wrap fires right after the fourth stamp.
                        if (count > line_limit)
                        {
                            count = 1.0f;
                            totalHeight += LEFT_MERGIN + 130.0f;
                        }
                    }
                    Scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(Scroll.GetComponent<RectTransform>().sizeDelta.x, totalHeight);
                    LineUpWrapper.GetComponent<RectTransform>().sizeDelta = new Vector2(LineUpWrapper.GetComponent<RectTransform>().sizeDelta.x, totalHeight);
                    totalStampLineUpHeight = totalHeight;
                    // Captured once per successful response, from wherever LineUpWrapper sits at
                    // that moment.
                    historyAreaHeight = LineUpWrapper.GetComponent<RectTransform>().anchoredPosition.y;
                }
            );
        }

        /*
         * スタンプポスト
         */
        private void postStamp(string name)
        {
            controller.EmitChatMessagePost(name);
        }

        /*
         * スタンプ履歴エリアの描画処理
         */
        private void updateStampHistoryArea()
        {
            // Does nothing until SetStamps has built the dictionary, so opening the panel early
            // shows no history change.
            if (null == StampDictionary) { return; }
            JSONArray JSONStampHistory = getStampHistoryFromPlayerPrefs();
            RectTransform rectTransformOfLineUp = LineUpWrapper.GetComponent<RectTransform>();
            RectTransform rectTransformOfScroll = Scroll.GetComponent<RectTransform>();

            // With no saved history, the row is hidden, the scroll area is sized to the grid plus
            // the bottom margin, and the grid is moved back to the top.
            if ((null == JSONStampHistory) || (null != JSONStampHistory && JSONStampHistory.Length <= 0))
            {
                RecentlyUsingWrapper.SetActive (false);
				rectTransformOfScroll.sizeDelta = new Vector2(rectTransformOfScroll.sizeDelta.x, totalStampLineUpHeight + BOTTOM_MERGIN);
				rectTransformOfLineUp.anchoredPosition = new Vector2(rectTransformOfLineUp.anchoredPosition.x, 0.0f);
            }
            else
            {
                RecentlyUsingWrapper.SetActive(true);

                //以前締めされたスタンプオブジェクトの削除
                if (null != historyStamps)
                {
                    foreach (GameObject obj in historyStamps)
                    {
                        UnityEngine.Object.Destroy(obj);
                    }
                }

                // With history present, the grid is shifted down to the captured offset and the
                // scroll area grows by that offset's absolute value.
                rectTransformOfScroll.sizeDelta = new Vector2(rectTransformOfScroll.sizeDelta.x, Math.Abs(this.historyAreaHeight) + totalStampLineUpHeight + BOTTOM_MERGIN);
                rectTransformOfLineUp.anchoredPosition = new Vector2(rectTransformOfLineUp.anchoredPosition.x, this.historyAreaHeight);

                List<GameObject> historyStampList = new List<GameObject>();

                // Walks from the newest entry, which is stored last, to the oldest. Indexes of 4
                // and above are skipped, so at most the first four stored entries are drawn.
                for (int i = JSONStampHistory.Length - 1; i >= 0; i--)
                {
                    if (4 <= i) { continue; }
                    if (null == JSONStampHistory[i].Str) { continue; }
                    string name = JSONStampHistory[i].Str;
                    if (null == name) { continue; }
                    // Names missing from the current dictionary are skipped. Their slot, which is
                    // computed from i, is left empty.
                    if (!StampDictionary.ContainsKey(name)) { continue; }
                    string key = JSONStampHistory[i].Str;


                    GameObject stampObj = CreateStampObject(key, StampDictionary[key], true);
                    stampObj.transform.parent = RecentlyUsingWrapper.transform;
                    RectTransform rectTransformOfStampObj = stampObj.GetComponent<RectTransform>();
                    rectTransformOfStampObj.sizeDelta = STAMP_SIZE;
                    // The slot index is min(4, length) - (i + 1), which puts the newest entry
                    // leftmost. For example, with 3 entries, i = 2 gets slot 0 at x = 24, and i =
                    // 0 gets slot 2 at x = 24 + 2 * 154 = 332.
                    rectTransformOfStampObj.anchoredPosition = new Vector2(24.0f + (Math.Min(4, JSONStampHistory.Length) - (i + 1)) * (24 + StampManager.STAMP_SIZE.x), -24.0f);
                    rectTransformOfStampObj.localScale = new Vector3(1.0f, 1.0f, 1.0f);

                    historyStampList.Add(stampObj);
                }
                historyStamps = historyStampList.ToArray();
            }

        }

        /*
         * スタンプ表示
         */
        public void DispStamp()
        {
            // Acts as a toggle. The history row is rebuilt only when the panel opens, so a click
            // made while the panel is open shows up the next time it opens.
            if(Wrapper.activeSelf)
            {
                Wrapper.SetActive(false);
            }
            else
            {
                Wrapper.SetActive(true);
                this.updateStampHistoryArea();
            }
        }

        /*
         * スタンプけす
         */
        public void HideStamp()
        {
            // Tolerates an unassigned Wrapper, unlike DispStamp.
            if (null == Wrapper) { return; }
            Wrapper.SetActive(false);
        }

        /*
         * PlayerPrefsへのスタンプ履歴の保存
         */
        private void setStampHistoryToPlayerPrefs(string stampName)
        {
            // Keeps the history free of duplicates, newest last, with at most four entries. An
            // earlier copy of the name is removed, the front is trimmed to three, and the name is
            // appended. For example, clicking b on [a,b,c,d] gives [a,c,d,b]. Clicking e on
            // [a,b,c,d] removes a and gives [b,c,d,e].
            JSONArray JSONStampHistory = getStampHistoryFromPlayerPrefs();
            if (null == JSONStampHistory)
            {
                JSONStampHistory = new JSONArray();
            }
            else
            {
                for (int i = JSONStampHistory.Length - 1; i >= 0; i--)
                {
                    if(JSONStampHistory[i].Str.Equals(stampName))
                    {
                        JSONStampHistory.Remove(i);
                        break;
                    }
                }

                // Removes the oldest entries from the front, keeping the last three, which are
                // the newest entries.
                while (JSONStampHistory.Length > STAMP_HISTORY_LENGTH - 1)
                {
                    JSONStampHistory.Remove(0);
                }
            }

            JSONStampHistory.Add(new JSONValue(stampName));
            PlayerPrefs.SetString("STAMP_HISTORY", JSONStampHistory.ToString());
        }

        private JSONArray getStampHistoryFromPlayerPrefs()
        {
            // Null means no history has ever been saved under the STAMP_HISTORY key. Callers treat
            // null and an empty array alike.
            if(!PlayerPrefs.HasKey("STAMP_HISTORY")){ return null; }

            string str = PlayerPrefs.GetString("STAMP_HISTORY");
            JSONArray JSONStampHistory = JSONArray.Parse(str);

            return JSONStampHistory;
        }

        /*
         * スタンプがクリックされた時の処理
         */

        private void stamp_OnClick(string idName)
        {
            // SoundManager here resolves to SingleCampaign.SoundManager, so the tap sound respects
            // its enabled flag. The post and the history update always run, in that order.
            SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_CS_tap_001"));
            this.postStamp(idName);
            this.setStampHistoryToPlayerPrefs(idName);
        }
    }
}
