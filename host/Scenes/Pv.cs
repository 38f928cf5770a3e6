/*
 * Registers the "PV" scene builder and the setups for its prefabs. The builder creates the JSON
 * holder, game manager and UI manager objects and cross-links the first two. It then adds ten
 * fighter slots, five cards shared by `PVMain` and `PVBtnReceiver`, two button groups, and several
 * popups that start hidden. Chat and log panels hold hidden row templates and NGUI buttons bound
 * to their managers by method name. Both fighter prefab paths share `PvFighter`, and the art
 * button path gets an `ArtParam`.
 */
using UnityEngine;

namespace Host
{
    public static partial class SceneTable
    {
        /// <summary>The PV battle scene (an asset-bundle scene the web view opens by name) and its fighter prefabs.</summary>
        static partial void RegisterPv()
        {
            Engine.Scenes["PV"] = () =>
            {
                var holderObject = new GameObject("JsonDataHolder");
                var managerObject = new GameObject("GameManager");
                var uiObject = new GameObject("UIManager");
                // `UI Root` and `cutin_wrapper` are not stored in any field and can be reached
                // only by name or by component type.
                new GameObject("UI Root").AddComponent<UIRoot>();
                new GameObject("cutin_wrapper").AddComponent<CutinReceiver>();
                var castle = new GameObject("Castle_mode");
                castle.AddComponent<CastleActionSpliter>();
                // PV has no siege: the castle's siege data stays empty, so the castle stays idle and hidden.
                castle.AddComponent<SetSiegeData>().SiegeParam = null;
                // `castle_pac` is an empty child of the castle object and is reachable only by
                // name.
                PvChild(castle, "castle_pac");
                // No SoloIdentifier in this scene: an inactive one makes Find answer null, as Unity's does.
                new GameObject("SoloIdentifier").SetActive(false);

                var holder = holderObject.AddComponent<PVJsonHolder>();
                // The holder and the game manager each keep the other's GameObject, so each can
                // reach the other without a lookup.
                holder.GameManager = managerObject;
                var main = managerObject.AddComponent<PVMain>();
                main.JsonDataHolder = holderObject;
                var ui = uiObject.AddComponent<PVBtnReceiver>();
                // The omikuji manager sits on the same object as `PVBtnReceiver` and the skill and
                // art holders added next.
                PvOmikujiPanel(uiObject);
                uiObject.AddComponent<SkillParamHolder>();
                uiObject.AddComponent<ArtParamHolder>();

                // The ten fighter slots, `lhs_1`–`lhs_5` and `rhs_1`–`rhs_5`, are empty scene-root
                // objects. `lhs_back` and `rhs_back` get no field and are reachable only by name.
                main.G_lhs_1 = new GameObject("lhs_1");
                main.G_lhs_2 = new GameObject("lhs_2");
                main.G_lhs_3 = new GameObject("lhs_3");
                main.G_lhs_4 = new GameObject("lhs_4");
                main.G_lhs_5 = new GameObject("lhs_5");
                main.G_rhs_1 = new GameObject("rhs_1");
                main.G_rhs_2 = new GameObject("rhs_2");
                main.G_rhs_3 = new GameObject("rhs_3");
                main.G_rhs_4 = new GameObject("rhs_4");
                main.G_rhs_5 = new GameObject("rhs_5");
                new GameObject("lhs_back");
                new GameObject("rhs_back");
                main.LhsBackObj = new GameObject("lhs_back_obj");
                main.RhsBackObj = new GameObject("rhs_back_obj");

                var status = new GameObject("status_screen");
                // Builds `status_screen/left_status/lhs_1_status` through `lhs_5_status`, and the
                // matching `right_status/rhs_*_status` children.
                foreach (var side in new[] { "left", "right" })
                {
                    var sideObject = PvChild(status, side + "_status");
                    for (int i = 1; i <= 5; i++) PvChild(sideObject, (side == "left" ? "lhs_" : "rhs_") + i + "_status");
                }

                // Index i creates `card_(i+1)` with a `CardParam` and a separate root
                // `card_cover_(i+1)`. For example, index 0 gives `card_1` and `card_cover_1`.
                var cards = new GameObject[5];
                ui.CardCovers = new UISprite[5];
                for (int i = 0; i < 5; i++)
                {
                    cards[i] = new GameObject("card_" + (i + 1));
                    cards[i].AddComponent<CardParam>();
                    ui.CardCovers[i] = new GameObject("card_cover_" + (i + 1)).AddComponent<UISprite>();
                }
                // Each card GameObject is shared, so `PVMain` and the button receiver refer to the
                // same object.
                main.Card1 = ui.Card1 = cards[0];
                main.Card2 = ui.Card2 = cards[1];
                main.Card3 = ui.Card3 = cards[2];
                main.Card4 = ui.Card4 = cards[3];
                main.Card5 = ui.Card5 = cards[4];
                ui.FrontBtns = PvChild(uiObject, "FrontBtns");
                ui.FrontAttackBtn = PvChild(ui.FrontBtns, "FrontAttackBtn").AddComponent<UIButton>();
                ui.FrontSkillBtn = PvChild(ui.FrontBtns, "FrontSkillBtn").AddComponent<UIButton>();
                ui.FrontArtsBtn = PvChild(ui.FrontBtns, "FrontArtsBtn").AddComponent<UIButton>();
                ui.RearBtns = PvChild(uiObject, "RearBtns");
                ui.RearAttackBtn = PvChild(ui.RearBtns, "RearAttackBtn").AddComponent<UIButton>();
                ui.RearSkillBtn = PvChild(ui.RearBtns, "RearSkillBtn").AddComponent<UIButton>();
                ui.ArtsBtn = PvChild(ui.RearBtns, "ArtsBtn").AddComponent<UIButton>();
                // Each assignment inside the array stores the new popup in its field and also
                // yields it for the loop, so creation, storage and hiding happen in one pass.
                // Hiding `FrontBtns` and `RearBtns` also makes the buttons created under them
                // inactive in the hierarchy.
                foreach (var hidden in new[] { ui.FrontBtns, ui.RearBtns, ui.ErrorPopup = PvChild(uiObject, "ErrorPopup"), ui.HpRefill = PvChild(uiObject, "HpRefill"),
                    ui.HpRefillDead = PvChild(uiObject, "HpRefillDead"), ui.GreyOutObject = PvChild(uiObject, "GreyOutObject"), ui.SkillListClose = PvChild(uiObject, "SkillListClose"),
                    ui.ArtListClose = PvChild(uiObject, "ArtListClose"), ui.CList = PvChild(uiObject, "CList"), ui.ArtListButtons = PvChild(uiObject, "ArtListButtons") })
                {
                    hidden.SetActive(false);
                }
                ui.MessagePopup = new GameObject("message_popup").AddComponent<UIWidget>();
                ui.OmikujiOnBtn = new GameObject("omikuji_pop_btn").AddComponent<UIButton>();
                // Loads by the same path as the `ArtParam` setup registered for `PV/art_btn`
                // below.
                ui.art_btn_prefab = (GameObject)Resources.Load("PV/art_btn");

                var chat = new GameObject("chat_panel");
                var chatManager = chat.AddComponent<PVChatManager>();
                // `PvRow` returns a hidden row, and `.gameObject` turns the added `PVChat` back
                // into that row, so the manager holds a hidden template.
                chatManager.SelfTalkObject = PvRow(chat, "self_talk").AddComponent<PVChat>().gameObject;
                chatManager.OtherTalkObject = PvRow(chat, "other_talk").AddComponent<PVChat>().gameObject;
                // The NGUI delegate binds `SendText` by name. Its first two argument slots are
                // filled with the chat label and the input field, so the send button passes both.
                var sendText = new EventDelegate(chatManager, "SendText");
                sendText.parameters[0] = new EventDelegate.Parameter(PvChild(chat, "chat_text").AddComponent<UILabel>(), null);
                sendText.parameters[1] = new EventDelegate.Parameter(PvChild(chat, "chat_input").AddComponent<UIInput>(), null);
                PvChild(chat, "chat_send_btn").AddComponent<UIButton>().onClick.Add(sendText);
                PvChild(chat, "chat_close_btn").AddComponent<UIButton>().onClick.Add(new EventDelegate(chatManager, "Close"));
                // The panel is hidden only after its buttons are wired. Deactivating it also hides
                // every child.
                chat.SetActive(false);
                ui.ChatPanel = chat;

                var log = new GameObject("log_panel");
                var logManager = log.AddComponent<PVBattleLogManager>();
                logManager.PartyObject = PvRow(log, "party_log").AddComponent<PVBattleLog>().gameObject;
                logManager.EnemyObject = PvRow(log, "enemy_log").AddComponent<PVBattleLog>().gameObject;
                PvChild(log, "log_close_btn").AddComponent<UIButton>().onClick.Add(new EventDelegate(logManager, "Close"));
                log.SetActive(false);
                ui.LogPanel = log;
            };
            // Both fighter prefab paths get the identical component set from `PvFighter`.
            Engine.Prefabs["Sprites/job/JobPV"] = PvFighter;
            Engine.Prefabs["Sprites/job/JobPVR"] = PvFighter;
            Engine.Prefabs["PV/art_btn"] = go => go.AddComponent<ArtParam>();
        }

        static GameObject PvChild(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>The omikuji draw panel on the UI manager, with the labels its manager finds.</summary>
        static void PvOmikujiPanel(GameObject ui)
        {
            // Mirrors the GVG panel but leaves out the nothing button, the SP gauge and the count
            // text. Here the card is placed under the UI object and has no Animator.
            var manager = ui.AddComponent<OmikujiManager>();
            manager.OmikujiPanel = PvChild(ui, "OmikujiPanel");
            PvChild(manager.OmikujiPanel, "OmikujiText_5").AddComponent<UnityEngine.UI.Text>();
            manager.UseOmikujiBtn = PvChild(manager.OmikujiPanel, "UseOmikujiBtn").AddComponent<UnityEngine.UI.Button>();
            PvChild(manager.UseOmikujiBtn.gameObject, "ToSoloLabel").AddComponent<UnityEngine.UI.Text>();
            manager.ToSoloBtn = PvChild(manager.OmikujiPanel, "ToSoloBtn").AddComponent<UnityEngine.UI.Button>();
            manager.OmikujiCloseBtn = PvChild(manager.OmikujiPanel, "OmikujiCloseBtn").AddComponent<UnityEngine.UI.Button>();
            manager.OmikujiPanel.SetActive(false);
            PvChild(PvChild(ui, "Omikuji_Card"), "omikuji_img").AddComponent<SpriteRenderer>();
        }

        /// <summary>A chat or log row template: hidden until a copy is filled in.</summary>
        static GameObject PvRow(GameObject panel, string name)
        {
            // The row is hidden as soon as it is parented, so only copies of it are ever shown.
            var row = PvChild(panel, name);
            row.SetActive(false);
            return row;
        }

        static void PvFighter(GameObject go)
        {
            go.AddComponent<Animator>();
            go.AddComponent<PVActionSpliter>();
            go.AddComponent<PVAttackEffectPlayer>();
            go.AddComponent<PVCutinPlayer>();
            // The prefab must contain the nested path `Job/JobPosition/Job`. Renderer, frame
            // ordering and soldier loading all go on that innermost object, not on the fighter
            // root.
            var job = go.transform.Find("Job/JobPosition/Job").gameObject;
            job.AddComponent<SpriteRenderer>();
            job.AddComponent<FrameOrder>();
            job.AddComponent<PVSolderLoad>();
        }
    }
}
