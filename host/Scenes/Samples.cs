/*
 * Registers builders for standalone sample and test scenes. Each builder creates a root object
 * with its component and fills the fields that component reads. The ScrollView builder lays out a
 * 3 × 8 gallery whose names and image paths come from `GalleryRows`. It also fills offset,
 * map-position, touch-image and arrow arrays that share one side order.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class SceneTable
    {
        /// <summary>
        /// Row names by index: 0 is top, 1 is center, 2 is bottom. They are used both for object
        /// names and for gallery image paths.
        /// </summary>
        static readonly string[] GalleryRows = { "top", "center", "bottom" };

        /// <summary>
        /// The debug and sample scenes that a build opens first (the host's `--scene NAME`): the native
        /// utilities, the log-in example, the socket test, the web view sample, the image gallery, and
        /// the boss, soldier and motion tests, with the inspector values their code reads.
        /// </summary>
        static partial void RegisterSamples()
        {
            Engine.Scenes["NativeUtilitiesExample"] = () =>
            {
                new GameObject("Main Camera").AddComponent<NativeUtilitiesExampleScene>();
                new GameObject("TestNativeUtilities").AddComponent<GUIText>();
            };
            Engine.Scenes["LoginExample"] = () =>
            {
                var example = new GameObject("LoginExampleScene").AddComponent<LoginExampleScene>();
                example.LogText = SampleChild(example.gameObject, "LogText").AddComponent<Text>();
            };
            Engine.Scenes["SocketTest"] = () =>
            {
                var test = new GameObject("SocketTestGemini").AddComponent<SocketTestGemini>();
                test.LogText = SampleChild(test.gameObject, "LogText").AddComponent<Text>();
                test.ShowDumpMessageToggle = SampleChild(test.gameObject, "ShowDumpMessageToggle").AddComponent<Toggle>();
            };
            Engine.Scenes["WebviewSample"] = () =>
            {
                new GameObject("WebviewSample").AddComponent<WebviewSample>();
            };
            Engine.Scenes["ScrollView"] = () =>
            {
                var manager = new GameObject("ScrollViewManager").AddComponent<ScrollViewManager>();
                manager.scrollContents = SampleChild(manager.gameObject, "ScrollContents");
                manager.scrollPositionX = new float[8];
                // Row scroll offsets. The row's y position below is their negative, so top sits at
                // +1020 and bottom at -1020.
                manager.scrollPositionY = new float[] { -1020f, 0f, 1020f };
                var lists = new GameObject[3][];
                for (int row = 0; row < 3; row++)
                {
                    lists[row] = new GameObject[8];
                    for (int column = 0; column < 8; column++)
                    {
                        // The scroll offset for column c is -640·c, which cancels that column's x
                        // position of 640·c. Every row writes the same value.
                        manager.scrollPositionX[column] = -640f * column;
                        var image = SampleChild(manager.scrollContents, GalleryRows[row] + (column + 1));
                        image.transform.localPosition = new Vector3(640f * column, -manager.scrollPositionY[row], 0f);
                        // For example, row 0 and column 2 give object `top3` at (1280, 1020, 0),
                        // image `gallery/top3.png`, and a scroll offset of -1280.
                        image.AddComponent<BackImageLoader>().imagePath = "gallery/" + GalleryRows[row] + (column + 1) + ".png";
                        lists[row][column] = image;
                    }
                }
                manager.imgObjListTop = lists[0];
                manager.imgObjListCenter = lists[1];
                manager.imgObjListBottom = lists[2];
                manager.touchImage = new Image[4];
                // The side order Top, Bottom, Right, Left is shared by the touch images and the
                // arrow buttons, so index i names the same side in both.
                string[] sides = { "Top", "Bottom", "Right", "Left" };
                for (int i = 0; i < 4; i++) manager.touchImage[i] = SampleChild(manager.gameObject, "Touch" + sides[i]).AddComponent<Image>();
                manager.imgMap = new ScrollViewManager.ImageMap();
                manager.imgMap.mapPositionX = new float[8];
                // Map columns sit 20 units apart (column c at 20·c). Rows are at 20, 0 and -20, in
                // the same top-center-bottom order as the gallery.
                for (int column = 0; column < 8; column++) manager.imgMap.mapPositionX[column] = 20f * column;
                manager.imgMap.mapPositionY = new float[] { 20f, 0f, -20f };
                manager.imgMap.imageMapIcon = SampleChild(manager.gameObject, "MapIcon").AddComponent<RectTransform>();
                // A value of 1 matches the center row's index in the map and gallery arrays.
                manager.imgMap.numY = 1;
                manager.arrorBtn = new ScrollViewManager.ArrorButton();
                manager.arrorBtn.arrorBtnImg = new GameObject[4];
                for (int i = 0; i < 4; i++)
                {
                    manager.arrorBtn.arrorBtnImg[i] = SampleChild(manager.gameObject, "Arrow" + sides[i]);
                    // All four arrows start hidden.
                    manager.arrorBtn.arrorBtnImg[i].SetActive(false);
                }
            };
            Engine.Scenes["BossTest"] = () =>
            {
                new GameObject("BossTest").AddComponent<BossTest>();
            };
            Engine.Scenes["SoldierTest"] = () =>
            {
                var test = new GameObject("SoldierTest").AddComponent<SoldierTest>();
                // Two frames, each 32 × 48, at x = 0 and x = 32, with a bottom-center pivot (0.5,
                // 0).
                test.JSON = "[{\"rect\": {\"x\": 0, \"y\": 0}, \"pivot\": {\"x\": 0.5, \"y\": 0.0}, \"width\": 32, \"height\": 48},"
                    + " {\"rect\": {\"x\": 32, \"y\": 0}, \"pivot\": {\"x\": 0.5, \"y\": 0.0}, \"width\": 32, \"height\": 48}]";
                test.Job = new GameObject("Job");
                test.Job.AddComponent<FrameOrder>();
            };
            Engine.Scenes["TestMotion"] = () =>
            {
                new GameObject("TestMotion").AddComponent<TestMotion>();
                // `Lancer01` is not referenced by the test component and can be reached only by
                // its name.
                new GameObject("Lancer01").AddComponent<Animator>();
            };
        }

        /// <summary>
        /// Parents without keeping world position, so the child starts at its parent's origin.
        /// </summary>
        static GameObject SampleChild(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
