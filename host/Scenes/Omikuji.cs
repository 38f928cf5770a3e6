using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class SceneTable
    {
        /// <summary>
        /// The omikuji draw panel on the GVG scene's UI_root_Canvas, and the collect mini-game scene
        /// `Omikuji` with its coin and get-ball prefabs.
        /// </summary>
        static partial void RegisterOmikuji()
        {
            // The previous builder is copied into a local before it is replaced. Calling
            // `Engine.Scenes["GVG"]` from inside the new lambda would look up the wrapper itself
            // and recurse.
            Action gvg;
            if (Engine.Scenes.TryGetValue("GVG", out gvg))
            {
                Engine.Scenes["GVG"] = () =>
                {
                    gvg();
                    // Depends on the original GVG builder having created an active object named
                    // `UI_root_Canvas`, because `GameObject.Find` only sees active objects.
                    OmikujiPanel(GameObject.Find("UI_root_Canvas"));
                };
            }

            Engine.Prefabs["Omikuji/coin_obj"] = go =>
            {
                go.AddComponent<CircleCollider2D>();
                var coin = go.AddComponent<OmikujiCoinCtr>();
                // The prefab must already contain children named `coinMini` and `coinBig`. The
                // sprite renderers are added to those children, not to the coin root.
                coin.coinMini = go.transform.Find("coinMini").gameObject.AddComponent<SpriteRenderer>();
                coin.coinBig = go.transform.Find("coinBig").gameObject.AddComponent<SpriteRenderer>();
            };
            Engine.Prefabs["Omikuji/GetBall"] = go =>
            {
                // The same `Rigidbody` that is added to the ball is handed to its controller, so
                // the controller needs no lookup.
                go.AddComponent<OmikujiGetBall>().Rb = go.AddComponent<Rigidbody>();
            };

            Engine.Scenes["Omikuji"] = () =>
            {
                var mainCamera = new GameObject("Main Camera").AddComponent<Camera>();
                // The `MainCamera` tag is what makes Unity's `Camera.main` return this camera. The
                // UI camera below is left untagged.
                mainCamera.tag = "MainCamera";
                var uiCamera = new GameObject("UICamera").AddComponent<Camera>();
                var canvas = new GameObject("UI_root_Canvas");
                canvas.AddComponent<Canvas>();
                canvas.AddComponent<CanvasScaler>();

                var collect = new GameObject("OmikujiCollect").AddComponent<OmikujiCollect>();
                collect.MainCamera = mainCamera;
                collect.UguiCamera = uiCamera;
                collect.CanvasObj = canvas;
                collect.LoadingObj = OmikujiChild(canvas, "LoadingObj");
                collect.LoadingBg = OmikujiChild(collect.LoadingObj, "LoadingBg").AddComponent<Image>();
                var gauge = OmikujiChild(canvas, "SpeedGauge");
                collect.SpeedGraduationObjs = new GameObject[40];
                // Creates 40 graduation marks under `SpeedGauge`, named `SpeedGraduation0` to
                // `SpeedGraduation39`, stored in index order.
                for (int i = 0; i < 40; i++) collect.SpeedGraduationObjs[i] = OmikujiChild(gauge, "SpeedGraduation" + i);
                collect.RunMeter = OmikujiChild(canvas, "RunMeter").AddComponent<Slider>();
                collect.RunMeterLast = OmikujiChild(canvas, "RunMeterLast").AddComponent<Slider>();
                OmikujiChild(canvas, "KunaiIcon").AddComponent<OmikujiKunaiIconWork>();
                collect.TimeTxt = OmikujiChild(canvas, "TimeTxt").AddComponent<Text>();
                collect.btGo = OmikujiChild(canvas, "RunBtn");
                collect.TalkCloudObj = OmikujiChild(canvas, "TalkCloud");
                collect.nextGetDistance = OmikujiChild(canvas, "NextGetDistance").AddComponent<Text>();
                collect.nextGetDistanceMax = OmikujiChild(canvas, "NextGetDistanceMax").AddComponent<Text>();
                collect.omikujiNumBox = OmikujiChild(canvas, "OmikujiNumBox");
                collect.omikujiNumBox.AddComponent<Animator>();
                collect.OmikujiNumObjs = new GameObject[7];
                // Creates seven digit slots, `OmikujiNum0` to `OmikujiNum6`, parented to the
                // animated number box.
                for (int i = 0; i < 7; i++) collect.OmikujiNumObjs[i] = OmikujiChild(collect.omikujiNumBox, "OmikujiNum" + i);
                collect.GetPointIcons = new GameObject[6];
                collect.GetPointObjs = new GameObject[6];
                collect.bgs = new GameObject[6];
                // For each of the six points, builds a hidden icon under the canvas, plus two
                // scene-root objects. For example, i = 2 gives `GetPointIcon2`,
                // `GetPoint2/takara2` with an Animator and `OmikujiBox`, and `bg2` with sprite
                // children `spr0` and `spr1`.
                for (int i = 0; i < 6; i++)
                {
                    collect.GetPointIcons[i] = OmikujiChild(canvas, "GetPointIcon" + i);
                    collect.GetPointIcons[i].SetActive(false);
                    collect.GetPointObjs[i] = new GameObject("GetPoint" + i);
                    var box = OmikujiChild(collect.GetPointObjs[i], "takara" + i);
                    box.AddComponent<Animator>();
                    box.AddComponent<OmikujiBox>();
                    collect.bgs[i] = new GameObject("bg" + i);
                    OmikujiChild(collect.bgs[i], "spr0").AddComponent<SpriteRenderer>();
                    OmikujiChild(collect.bgs[i], "spr1").AddComponent<SpriteRenderer>();
                }
                collect.errorPopup = OmikujiChild(canvas, "ErrorPopup");
                collect.errorText = OmikujiChild(collect.errorPopup, "ErrorText").AddComponent<Text>();
                var hatsume = new GameObject("Hatsume");
                collect.HatsumeAnimt = hatsume.AddComponent<Animator>();
                hatsume.AddComponent<OmikujiHatumeMotionEvent>();
                // Uses the same path string under which the get-ball prefab setup is registered
                // above.
                collect.GetBallPref = Resources.Load<GameObject>("Omikuji/GetBall");
                collect.effWhiteFlash = new GameObject("WhiteFlash").AddComponent<ParticleSystem>();
                // The flash effect starts inactive. It is reachable only through the
                // `effWhiteFlash` field.
                collect.effWhiteFlash.gameObject.SetActive(false);

                var generator = new GameObject("CoinGenerator").AddComponent<OmikujiCoinGenerator>();
                // Reads the controller off the loaded coin object, so that object must carry the
                // `OmikujiCoinCtr` added by the coin prefab setup.
                generator.coin_base = Resources.Load<GameObject>("Omikuji/coin_obj").GetComponent<OmikujiCoinCtr>();
                generator.getMoveTrgObj = OmikujiChild(canvas, "CoinTarget");
                generator.mainCamera = mainCamera;
                generator.uiCamera = uiCamera;
                generator.iconCoin = OmikujiChild(canvas, "IconCoin").AddComponent<Image>();
                generator.iconCoin.gameObject.AddComponent<Animator>();
                generator.objGetCoinNum = OmikujiChild(canvas, "GetCoinNum");
                generator.objGetCoinNum.AddComponent<Animator>();
                // This text child is not stored in any field and can be reached only by its name
                // under `GetCoinNum`.
                OmikujiChild(generator.objGetCoinNum, "text_getCoinNum").AddComponent<Text>();

                var lines = new GameObject("SpeedLine").AddComponent<OmikujiSpeedLineGenerator>();
                lines.effSpeedLine = OmikujiChild(lines.gameObject, "effSpeedLine");
                lines.effSpeedLine.AddComponent<SpriteRenderer>();
                lines.effSpeedLine.AddComponent<OmikujiSpeedLineCtr>();
                // The speed line is a hidden template under `SpeedLine`. Its renderer and
                // controller are attached before it is deactivated.
                lines.effSpeedLine.SetActive(false);
            };
        }

        /// <summary>OmikujiManager with its panel, count label, SP gauge and card, on the GVG canvas.</summary>
        static void OmikujiPanel(GameObject canvas)
        {
            // The manager goes on the canvas object itself. The panel is filled with its labels,
            // buttons and SP gauge before being hidden, and the count text and card sit directly
            // under the canvas, outside the panel.
            var manager = canvas.AddComponent<OmikujiManager>();
            manager.OmikujiPanel = OmikujiChild(canvas, "OmikujiPanel");
            OmikujiChild(manager.OmikujiPanel, "OmikujiText_5").AddComponent<Text>();
            manager.UseOmikujiBtn = OmikujiChild(manager.OmikujiPanel, "UseOmikujiBtn").AddComponent<Button>();
            OmikujiChild(manager.UseOmikujiBtn.gameObject, "ToSoloLabel").AddComponent<Text>();
            manager.NothingOmikujiBtn = OmikujiChild(manager.OmikujiPanel, "NothingOmikujiBtn");
            manager.ToSoloBtn = OmikujiChild(manager.OmikujiPanel, "ToSoloBtn").AddComponent<Button>();
            manager.OmikujiCloseBtn = OmikujiChild(manager.OmikujiPanel, "OmikujiCloseBtn").AddComponent<Button>();
            // `SpGauge` is created inline and only its `SpNumWrapper` child is kept. The parent of
            // `numbers` is therefore `SpGauge`, and the gauge image below becomes a sibling of the
            // wrapper.
            var numbers = OmikujiChild(OmikujiChild(manager.OmikujiPanel, "SpGauge"), "SpNumWrapper");
            OmikujiChild(numbers, "NowSp").AddComponent<Text>();
            OmikujiChild(numbers, "MaxSp").AddComponent<Text>();
            OmikujiChild(numbers.transform.parent.gameObject, "OmikujiSpGauge").AddComponent<Image>();
            manager.OmikujiPanel.SetActive(false);
            manager.OmikujiCntText = OmikujiChild(canvas, "OmikujiCntText");
            manager.OmikujiCntText.AddComponent<Text>();
            var card = OmikujiChild(canvas, "Omikuji_Card");
            card.AddComponent<Animator>();
            OmikujiChild(card, "omikuji_img").AddComponent<SpriteRenderer>();
        }

        /// <summary>
        /// Passing `false` to `SetParent` keeps the new object's default local transform, so each
        /// child sits at its parent's origin.
        /// </summary>
        static GameObject OmikujiChild(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
