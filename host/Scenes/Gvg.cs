/*
 * Registers four prefab builders and the GVG scene builder. The prefab builders add components and
 * named children to an object passed in, and the Job and JobR fighter paths share GvgFighter. The
 * scene builder works in sections: the game manager and data holder, the field slots and damage
 * labels, cut-ins, the castle and dead-mode packs, the status tree, then two canvases and the UI
 * under UI_root_Canvas. It fills each component's fields with the objects it makes, often giving
 * one object to several components through chained assignments. It switches most panels off only
 * after their children are built, so those children stay active themselves but are hidden with the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class SceneTable
    {
        /// <summary>
        /// The guild battle scene `GVG`: the game manager and the data holder, the UI canvas with its
        /// buttons, popups, chat and log panels, the castle and dead-mode packs, the cut-in wrappers and the
        /// fighters' slots; the fighter prefabs `Sprites/job/Job` and `JobR`, the deck-change button pair
        /// and the art list button.
        /// </summary>
        static partial void RegisterGvg()
        {
            Engine.Prefabs["Sprites/job/Job"] = GvgFighter;
            Engine.Prefabs["Sprites/job/JobR"] = GvgFighter;
            // The pair holds SelectBtn0 and SelectBtn1, named from 0. Each is a Button with a
            // NowUsing image and a DeckName text.
            Engine.Prefabs["DeckChange/ButtonPair"] = go =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var button = GvgChild(go, "SelectBtn" + i);
                    button.AddComponent<Button>();
                    GvgChild(button, "NowUsing").AddComponent<Image>();
                    GvgChild(button, "DeckName").AddComponent<Text>();
                }
            };
            // The art button template has ArtParam, a Button and a name text that carries
            // TextShrinker.
            Engine.Prefabs["GVG/ArtBtn"] = go =>
            {
                go.AddComponent<ArtParam>();
                go.AddComponent<Button>();
                GvgChild(go, "ArtNameText").AddComponent<TextShrinker>();
            };

            Engine.Scenes["GVG"] = () =>
            {
                // Main and the battle data, art data and soldier data components share the
                // GameManager object. The holder and the manager point at each other.
                var gameManager = new GameObject("GameManager");
                var main = gameManager.AddComponent<Main>();
                gameManager.AddComponent<BattleDataInsert>();
                gameManager.AddComponent<SetArtData>();
                var soldiers = gameManager.AddComponent<SetSolderData>();
                var holder = new GameObject("JsonDataHolder").AddComponent<JsonHolder>();
                holder.GameManager = gameManager;
                main.JsonDataHolder = holder.gameObject;

                // the field: five front slots a side, the rear lines
                main.RightWrapper = new GameObject("RightWrapper");
                // Left slots are top-level objects, while right slots are children of
                // RightWrapper. The back lines are split: Main gets the lhs and rhs back objects,
                // and the soldier data component gets lhs_back and rhs_back.
                main.G_lhs_1 = new GameObject("lhs_1");
                main.G_lhs_2 = new GameObject("lhs_2");
                main.G_lhs_3 = new GameObject("lhs_3");
                main.G_lhs_4 = new GameObject("lhs_4");
                main.G_lhs_5 = new GameObject("lhs_5");
                main.G_rhs_1 = GvgChild(main.RightWrapper, "rhs_1");
                main.G_rhs_2 = GvgChild(main.RightWrapper, "rhs_2");
                main.G_rhs_3 = GvgChild(main.RightWrapper, "rhs_3");
                main.G_rhs_4 = GvgChild(main.RightWrapper, "rhs_4");
                main.G_rhs_5 = GvgChild(main.RightWrapper, "rhs_5");
                main.LhsBackObj = new GameObject("lhs_back_obj");
                main.LhsBackMyselfObj = new GameObject("lhs_back_myself_obj");
                main.RhsBackObj = new GameObject("rhs_back_obj");
                soldiers.LhsBack = new GameObject("lhs_back");
                soldiers.RhsBack = new GameObject("rhs_back");
                // LeftMeteorHock and bg_1 are made with no field kept, so they exist only in the
                // scene.
                new GameObject("LeftMeteorHock");
                new GameObject("bg_1").AddComponent<SpriteRenderer>();
                // Each side's five slots get a top-level damage object with a damage_score text
                // child. The castle has one on the right side only, and no field stores any of
                // these.
                for (int i = 1; i <= 5; i++)
                {
                    GvgChild(new GameObject("l_side_damage_" + i), "damage_score").AddComponent<Text>();
                    GvgChild(new GameObject("r_side_damage_" + i), "damage_score").AddComponent<Text>();
                }
                GvgChild(new GameObject("r_side_damage_castle"), "damage_score").AddComponent<Text>();
                // Attack effect objects for both directions, each with its own Animator.
                new GameObject("Attack_Effects").AddComponent<Animator>();
                new GameObject("Reverse_Attack_Effects").AddComponent<Animator>();

                // cut-ins and the art screen
                var cutin = new GameObject("cutin_wrapper");
                // The wrapper's CutinCore sprite is kept in a local and later handed to the skill
                // action as its cut-in core.
                cutin.AddComponent<Animator>();
                cutin.AddComponent<CutinReceiver>();
                var cutinCore = GvgChild(cutin, "CutinCore");
                cutinCore.AddComponent<SpriteRenderer>();
                var cutinName = new GameObject("cutin_name");
                cutinName.AddComponent<Animator>();
                GvgChild(cutinName, "cutin_name_text").AddComponent<Text>();
                // The combo cut-in has three rows, top, middle and bottom. Each row has a user
                // name text and four digit sprites: th, hu, ten and one.
                var combo = new GameObject("combo_cutin_wrapper");
                combo.AddComponent<Animator>();
                foreach (var place in new[] { "top", "middle", "bottom" })
                {
                    var slot = GvgChild(combo, "combo_cutin_" + place);
                    slot.AddComponent<SpriteRenderer>();
                    GvgChild(slot, "combo_user_name").AddComponent<Text>();
                    foreach (var digit in new[] { "th", "hu", "ten", "one" }) GvgChild(slot, "combo_num_" + digit).AddComponent<SpriteRenderer>();
                }
                var artName = new GameObject("art_name_on_screen");
                artName.AddComponent<Animator>();
                GvgChild(artName, "art_name_on_screen_text").AddComponent<Text>();
                new GameObject("art_screen_wrapper").AddComponent<Animator>();

                // castle and dead-mode packs
                var castleMode = new GameObject("Castle_mode");
                // The castle pack carries the action spliter, the siege data and the castle UI on
                // one object. Main keeps castle_pac; the spliter keeps the castle and the Cannon,
                // and the Cannon starts inactive.
                var castle = castleMode.AddComponent<CastleActionSpliter>();
                castleMode.AddComponent<SetSiegeData>();
                var castleUI = castleMode.AddComponent<CastleUIManager>();
                main.CastlePac = GvgChild(castleMode, "castle_pac");
                main.CastlePac.AddComponent<Animator>();
                castle.CastleObject = GvgChild(main.CastlePac, "castle");
                castle.Cannon = GvgChild(castleMode, "Cannon");
                castle.Cannon.AddComponent<Animator>();
                castle.Cannon.SetActive(false);
                // Main keeps dead_pac, and the two dead-mode components get their fields in the UI
                // section below.
                var deadMode = new GameObject("Dead_mode");
                var dead = deadMode.AddComponent<DeadModeManager>();
                var deadUI = deadMode.AddComponent<DeadUIManager>();
                main.DeadPac = GvgChild(deadMode, "dead_pac");
                main.DeadPac.AddComponent<Animator>();

                // the status screen over the fighters
                var status = new GameObject("StatusScreenWrapper");
                // Five status rows per side; no field keeps this tree.
                var left = GvgChild(status, "LeftStatus");
                var right = GvgChild(status, "RightStatus");
                for (int i = 1; i <= 5; i++)
                {
                    GvgChild(left, "Lhs" + i + "Status");
                    GvgChild(right, "Rhs" + i + "Status");
                }

                // OverUICanvas holds only a scaler and is reached through ui.OverUICanvas. The six
                // battle components sit on UI_root_Canvas.
                var overCanvas = new GameObject("OverUICanvas");
                overCanvas.AddComponent<CanvasScaler>();
                var canvas = new GameObject("UI_root_Canvas");
                canvas.AddComponent<CanvasScaler>();
                var ui = canvas.AddComponent<UIBtnObjects>();
                canvas.AddComponent<AttackActions>();
                var skill = canvas.AddComponent<SkillAction>();
                var art = canvas.AddComponent<ArtAction>();
                var deck = canvas.AddComponent<DeckChange>();
                var vanguard = canvas.AddComponent<ChangeVanguard>();
                ui.OverUICanvas = overCanvas;
                ui.StatusTouchScreen = GvgButton(canvas, "StatusTouchScreen");
                ui.HomeButton = GvgButton(canvas, "HomeButton");

                // command buttons: front line, rear line, rear line in siege mode
                ui.MiddleBtns = GvgChild(canvas, "MiddleBtns");
                // The three command groups share MiddleBtns and its CanvasGroup. The siege group
                // starts inactive, which leaves the front and rear groups showing.
                ui.MiddleBtns.AddComponent<CanvasGroup>();
                ui.FrontBtns = GvgChild(ui.MiddleBtns, "FrontBtns");
                ui.FrontAttackBtn = GvgButton(ui.FrontBtns, "FrontAttackBtn");
                ui.FrontSkillBtn = GvgButton(ui.FrontBtns, "FrontSkillBtn");
                ui.FrontArtBtn = GvgButton(ui.FrontBtns, "FrontArtBtn");
                ui.FrontDeckChangeBtn = GvgButton(ui.FrontBtns, "FrontDeckChangeBtn");
                ui.RearBtns = GvgChild(ui.MiddleBtns, "RearBtns");
                ui.RearAttackBtn = GvgButton(ui.RearBtns, "RearAttackBtn");
                ui.RearSkillBtn = GvgButton(ui.RearBtns, "RearSkillBtn");
                ui.RearArtBtn = GvgButton(ui.RearBtns, "RearArtBtn");
                ui.RearDeckChangeBtn = GvgButton(ui.RearBtns, "RearDeckChangeBtn");
                ui.RearSiegeBtns = GvgChild(ui.MiddleBtns, "RearSiegeBtns");
                ui.RearAttackSiegeBtn = GvgButton(ui.RearSiegeBtns, "RearAttackSiegeBtn");
                ui.RearSiegeSkillBtn = GvgButton(ui.RearSiegeBtns, "RearSiegeSkillBtn");
                ui.RearArtSiegeBtn = GvgButton(ui.RearSiegeBtns, "RearArtSiegeBtn");
                ui.RearSiegeBtns.SetActive(false);

                // the cards
                ui.CList = GvgChild(canvas, "CList");
                // Every card's cover starts inactive, and CList itself is switched off once its
                // cards exist, so the cards stay active but are hidden with it. The same five card
                // objects go to both Main and the UI.
                ui.CardCovers = new Image[5];
                var cards = new GameObject[5];
                for (int i = 0; i < 5; i++)
                {
                    cards[i] = GvgChild(ui.CList, "Card" + (i + 1));
                    cards[i].AddComponent<CardParam>();
                    GvgButton(cards[i], "CardListener");
                    ui.CardCovers[i] = GvgChild(cards[i], "CardCover").AddComponent<Image>();
                    ui.CardCovers[i].gameObject.SetActive(false);
                }
                main.Card1 = ui.Card1 = cards[0];
                main.Card2 = ui.Card2 = cards[1];
                main.Card3 = ui.Card3 = cards[2];
                main.Card4 = ui.Card4 = cards[3];
                main.Card5 = ui.Card5 = cards[4];
                // The refill areas are kept as GameObjects even though each carries a Button. The
                // mini deck-change button sits under CardRefillHalf.
                ui.CardRefill = GvgButton(canvas, "CardRefill").gameObject;
                ui.CardRefillHalf = GvgButton(canvas, "CardRefillHalf").gameObject;
                ui.MiniDeckChangeBtn = GvgButton(ui.CardRefillHalf, "MiniDeckChangeBtn");
                ui.SkillListClose = GvgChild(canvas, "SkillListClose");
                ui.SkillListCloseBtn = GvgButton(ui.SkillListClose, "SkillListCloseBtn");
                ui.CList.SetActive(false);
                ui.SkillListClose.SetActive(false);
                // The skill popup gets its icon, three texts, and start and close buttons before
                // it is switched off. No field here holds the texts.
                skill.SkillPopUp = ui.SkillPop = GvgChild(canvas, "SkillPopUp");
                skill.SkillPopUp.AddComponent<SkillParamHolder>();
                GvgChild(skill.SkillPopUp, "SkillIcon").AddComponent<Image>();
                GvgChild(skill.SkillPopUp, "SkillTitleBarText").AddComponent<Text>();
                GvgChild(skill.SkillPopUp, "SkillDesText").AddComponent<Text>();
                GvgChild(skill.SkillPopUp, "SkillRangeText").AddComponent<Text>();
                ui.SkillStart = GvgButton(skill.SkillPopUp, "SkillStart");
                ui.SkillClose = GvgButton(skill.SkillPopUp, "SkillClose");
                skill.SkillPopUp.SetActive(false);
                skill.CutinCore = cutinCore;

                // special arts: the list, its pager, the popup, the enemy art badges
                art.ArtBtn = Resources.Load<GameObject>("GVG/ArtBtn");
                // art.ArtBtn, loaded just above, comes from GVG/ArtBtn, the same key the prefab
                // builder at the top is registered under.
                art.ArtListButtons = GvgChild(canvas, "ArtListButtons");
                art.ArtsListWrapper = GvgChild(art.ArtListButtons, "ArtsListWrapper");
                ui.ArtListLeftBtn = GvgButton(art.ArtListButtons, "ArtListLeftBtn");
                ui.ArtListRightBtn = GvgButton(art.ArtListButtons, "ArtListRightBtn");
                // Five pages, ArtPager_0 to ArtPager_4, each with PagerOn_i and PagerOff_i
                // children that use the same index. Each page goes to its own field.
                var pager = GvgChild(art.ArtListButtons, "ArtPagerWrapper");
                var pagers = new GameObject[5];
                for (int i = 0; i < 5; i++)
                {
                    pagers[i] = GvgChild(pager, "ArtPager_" + i);
                    GvgChild(pagers[i], "PagerOn_" + i);
                    GvgChild(pagers[i], "PagerOff_" + i);
                }
                art.artPager0 = pagers[0];
                art.artPager1 = pagers[1];
                art.artPager2 = pagers[2];
                art.artPager3 = pagers[3];
                art.artPager4 = pagers[4];
                // The list and its wrapper start inactive, and so do the close area, the popup and
                // the timer below.
                art.ArtsListWrapper.SetActive(false);
                art.ArtListButtons.SetActive(false);
                ui.ArtListClose = GvgChild(canvas, "ArtListClose");
                ui.ArtListCloseBtn = GvgButton(ui.ArtListClose, "ArtListCloseBtn");
                ui.ArtListClose.SetActive(false);
                // Each detail part of the art popup gets its own field on the art action. The
                // range, time and initiator texts are children of those parts, and ArtUsedText is
                // kept as its Text component.
                art.ArtPopUp = ui.ArtPop = GvgChild(canvas, "ArtPopUp");
                art.ArtPopUp.AddComponent<ArtParamHolder>();
                GvgChild(art.ArtPopUp, "ArtIcon").AddComponent<Image>();
                GvgChild(art.ArtPopUp, "ArtTitleBarText").AddComponent<Text>();
                GvgChild(art.ArtPopUp, "ArtDesText").AddComponent<Text>();
                art.ArtTitleEnable = GvgChild(art.ArtPopUp, "ArtTitleEnable");
                art.ArtTitleNow = GvgChild(art.ArtPopUp, "ArtTitleNow");
                var titleBg = GvgChild(art.ArtTitleNow, "ArtTitleBgNowActivate");
                GvgChild(titleBg, "BgSindex").AddComponent<Image>();
                GvgChild(titleBg, "SindexLabel").AddComponent<Text>();
                art.ArtDesRangeObject = GvgChild(art.ArtPopUp, "ArtDesRangeObject");
                GvgChild(art.ArtDesRangeObject, "ArtRangeText").AddComponent<Text>();
                art.ArtDesRange2Object = GvgChild(art.ArtPopUp, "ArtDesRange2Object");
                GvgChild(art.ArtDesRange2Object, "ArtRangeText2").AddComponent<Text>();
                art.ArtTimeObject = GvgChild(art.ArtPopUp, "ArtTimeObject");
                GvgChild(art.ArtTimeObject, "ArtDesLeadTimeText").AddComponent<Text>();
                art.ArtInitiatorObject = GvgChild(art.ArtPopUp, "ArtInitiatorObject");
                GvgChild(art.ArtInitiatorObject, "ArtInitiatorName").AddComponent<Text>();
                art.ArtUsedText = GvgChild(art.ArtPopUp, "ArtUsedText").AddComponent<Text>();
                ui.ArtStartBtn = GvgButton(art.ArtPopUp, "ArtStartBtn");
                ui.ArtClose = GvgButton(art.ArtPopUp, "ArtClose");
                art.ArtPopUp.SetActive(false);
                // The timer panel and its two labels start inactive. The three text objects stay
                // active but are hidden by their inactive parent.
                art.ArtTimerLeft = GvgChild(canvas, "ArtTimerLeft");
                art.ArtActivateLabel = GvgChild(art.ArtTimerLeft, "ArtActivateLabel");
                art.ArtLimitLabel = GvgChild(art.ArtTimerLeft, "ArtLimitLabel");
                art.ArtLeadtimeText = GvgChild(art.ArtTimerLeft, "ArtLeadtimeText");
                art.ArtLimittimeText = GvgChild(art.ArtTimerLeft, "ArtLimittimeText");
                art.ArtTimeLabel = GvgChild(art.ArtTimerLeft, "ArtTimeLabel");
                art.ArtActivateLabel.SetActive(false);
                art.ArtLimitLabel.SetActive(false);
                art.ArtTimerLeft.SetActive(false);
                // Both enemy art badges start inactive, and each holds one button.
                ui.EnemyArtOn = GvgChild(canvas, "EnemyArtOn");
                ui.EnemyArtOnBtn = GvgButton(ui.EnemyArtOn, "EnemyArtOnBtn");
                ui.EnemyArtReady = GvgChild(canvas, "EnemyArtReady");
                ui.EnemyArtReadyBtn = GvgButton(ui.EnemyArtReady, "EnemyArtReadyBtn");
                ui.EnemyArtOn.SetActive(false);
                ui.EnemyArtReady.SetActive(false);

                // popups, recovery panels, siege and dead-mode status
                ui.GreyOutObject = GvgChild(canvas, "GreyOutObject");
                // The grey-out, error and message popups and both HP refill panels start inactive.
                // The error and message texts get no field.
                ui.GreyOutObject.SetActive(false);
                ui.ErrorPopup = GvgChild(canvas, "ErrorPopup");
                GvgChild(ui.ErrorPopup, "ErrorText").AddComponent<Text>();
                ui.ErrorClose = GvgButton(ui.ErrorPopup, "ErrorClose");
                ui.ErrorPopup.SetActive(false);
                ui.MessagePopup = GvgChild(canvas, "MessagePopup");
                GvgChild(ui.MessagePopup, "MessageText").AddComponent<Text>();
                ui.MessagePopup.SetActive(false);
                ui.HpRefill = GvgChild(canvas, "HpRefill");
                ui.HPRefillBtn = GvgButton(ui.HpRefill, "HPRefillBtn");
                ui.HpRefill.SetActive(false);
                ui.HpRefillDead = GvgChild(canvas, "HpRefillDead");
                ui.HPRefillDeadBtn = GvgButton(ui.HpRefillDead, "HPRefillDeadBtn");
                ui.HpRefillDead.SetActive(false);
                // One CastleHealthWrapper object is shared by the UI, the castle spliter and the
                // castle UI manager through a chained assignment. CannonBtn is shared the same way
                // by the UI and the castle UI, and the wrapper starts inactive.
                ui.CastleHealthWrapper = castle.castleUI = castleUI.castleHealthWrapper = GvgChild(canvas, "CastleHealthWrapper");
                castleUI.castleTimeBar = GvgChild(ui.CastleHealthWrapper, "CastleTimeBar").AddComponent<Image>();
                castleUI.castleHPBar = GvgChild(ui.CastleHealthWrapper, "CastleHPBar").AddComponent<Image>();
                ui.CannonBtn = castleUI.CannonBtn = GvgButton(ui.CastleHealthWrapper, "CannonBtn");
                ui.CastleHealthWrapper.SetActive(false);
                // DeadUIWrapper is shared the same way by the UI, the dead-mode manager and the
                // dead UI, and it starts inactive.
                ui.DeadUIWrapper = dead.deadUI = deadUI.DeadStatusWrapper = GvgChild(canvas, "DeadUIWrapper");
                deadUI.DeadTimeBar = GvgChild(ui.DeadUIWrapper, "DeadTimeBar").AddComponent<Image>();
                deadUI.DeadCastleHPBar = GvgChild(ui.DeadUIWrapper, "DeadCastleHPBar").AddComponent<Image>();
                ui.DeadUIWrapper.SetActive(false);

                // bottom bars: the old one and the one with the front/rear swap
                ui.BottomArea = GvgChild(canvas, "BottomArea");
                // Both bottom bars are built and left active. BottomArea has separate chat and log
                // buttons and ReloadBtnOld; UtilArea has the combined log-and-chat button, notify
                // and vanguard change.
                ui.ChatBtn = GvgButton(ui.BottomArea, "ChatBtn");
                ui.LogBtn = GvgButton(ui.BottomArea, "LogBtn");
                ui.OmikujiOnBtn = GvgButton(ui.BottomArea, "OmikujiOnBtn");
                ui.ReloadBtnOld = GvgButton(ui.BottomArea, "ReloadBtnOld");
                ui.UtilArea = GvgChild(canvas, "UtilArea");
                ui.LogAndChatBtn = GvgButton(ui.UtilArea, "LogAndChatBtn");
                ui.OmikujiBtn = GvgButton(ui.UtilArea, "OmikujiBtn");
                ui.ReloadBtn = GvgButton(ui.UtilArea, "ReloadBtn");
                ui.NotifyBtn = GvgButton(ui.UtilArea, "NotifyBtn");
                ui.ChangeVanguardBtn = GvgButton(ui.UtilArea, "ChangeVanguardBtn");

                // chat and battle-log panels
                var chatPanel = ui.ChatPanel = GvgChild(canvas, "ChatPanel");
                // The chat manager gets a content RectTransform, two row templates from GvgRow,
                // and an input field whose listener points back at it. The tabs cross over: LogTab
                // sits on the chat panel and ChatTab on the log panel. The panel is switched off
                // only after all of this exists.
                var chat = chatPanel.AddComponent<GVGChatManager>();
                chat.contentsPrefab = GvgChild(chatPanel, "ChatContent").AddComponent<RectTransform>();
                chat.selfChatPrefab = GvgRow(chatPanel, "SelfChat").AddComponent<GVGChat>();
                chat.otherChatPrefab = GvgRow(chatPanel, "OtherChat").AddComponent<GVGChat>();
                var input = GvgChild(chatPanel, "ChatInput");
                chat.uiInput = input.AddComponent<InputField>();
                input.AddComponent<GVGChatEventListener>().manager = chat;
                chat.uiSendButton = GvgButton(chatPanel, "ChatSendBtn");
                chat.uiCloseButton = GvgButton(chatPanel, "ChatCloseBtn");
                chat.uiReloadButton = GvgButton(chatPanel, "ChatReloadBtn");
                ui.LogTab = GvgButton(chatPanel, "LogTab");
                chatPanel.SetActive(false);
                var logPanel = ui.LogPanel = GvgChild(canvas, "LogPanel");
                // The log panel follows the chat panel's layout but has no input field.
                var log = logPanel.AddComponent<GVGBattleLogManager>();
                log.contentsPrefab = GvgChild(logPanel, "LogContent").AddComponent<RectTransform>();
                log.playerLogPrefab = GvgRow(logPanel, "PlayerLog").AddComponent<GVGBattleLog>();
                log.enemyLogPrefab = GvgRow(logPanel, "EnemyLog").AddComponent<GVGBattleLog>();
                log.uiCloseButton = GvgButton(logPanel, "LogCloseBtn");
                log.uiReloadButton = GvgButton(logPanel, "LogReloadBtn");
                ui.ChatTab = GvgButton(logPanel, "ChatTab");
                logPanel.SetActive(false);

                // deck change and front/rear swap panels
                deck.DeckChangeWrapper = GvgChild(canvas, "DeckChangeWrapper");
                // Reload sits in the select menu, the exec button in the confirm panel and close
                // in the wrapper. All three are stored as GameObjects.
                deck.SelectMenuWrapper = GvgChild(deck.DeckChangeWrapper, "SelectMenuWrapper");
                var deckScroll = GvgChild(deck.SelectMenuWrapper, "ScrollView");
                GvgChild(deckScroll, "Content");
                // ScrollView is a non-public instance field of DeckChange, so it is set by
                // reflection. If no such field exists, GetField returns null and this line throws
                // NullReferenceException; a field type that cannot hold a GameObject makes
                // SetValue throw ArgumentException.
                typeof(DeckChange).GetField("ScrollView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(deck, deckScroll);
                deck.ReloadBtn = GvgButton(deck.SelectMenuWrapper, "DeckReloadBtn").gameObject;
                deck.ConfirmWrapper = GvgChild(deck.DeckChangeWrapper, "ConfirmWrapper");
                deck.BeforeName = GvgChild(deck.ConfirmWrapper, "BeforeName");
                deck.AfterName = GvgChild(deck.ConfirmWrapper, "AfterName");
                deck.TextInBattle = GvgChild(deck.ConfirmWrapper, "TextInBattle");
                deck.TextPreBattle = GvgChild(deck.ConfirmWrapper, "TextPreBattle");
                deck.ChangeBtn = GvgButton(deck.ConfirmWrapper, "DeckChangeExecBtn").gameObject;
                deck.CloseBtn = GvgButton(deck.DeckChangeWrapper, "DeckCloseBtn").gameObject;
                deck.SPLabel = GvgChild(deck.DeckChangeWrapper, "SPLabel");
                deck.SPMAXLabel = GvgChild(deck.DeckChangeWrapper, "SPMAXLabel");
                deck.SPGauge = GvgChild(deck.DeckChangeWrapper, "SPGauge");
                deck.DeckChangeWrapper.SetActive(false);
                // The vanguard panel is the same object as ui.ChangeVanguardPanel. Five front
                // members are buttons under FrontPanel, and five back members are buttons inside
                // the scroll Content, whose RectTransform becomes the ScrollRect's content.
                vanguard.MainPanel = ui.ChangeVanguardPanel = GvgChild(canvas, "ChangeVanguardPanel");
                vanguard.FrontPanel = GvgChild(vanguard.MainPanel, "FrontPanel");
                vanguard.VangurdList = new GameObject[5];
                for (int i = 0; i < 5; i++) vanguard.VangurdList[i] = GvgButton(vanguard.FrontPanel, "FrontMember" + (i + 1)).gameObject;
                vanguard.BackPanel = GvgChild(vanguard.MainPanel, "BackPanel");
                var backScroll = GvgChild(vanguard.BackPanel, "ScrollView");
                vanguard.ScrollContents = GvgChild(backScroll, "Content");
                backScroll.AddComponent<ScrollRect>().content = vanguard.ScrollContents.AddComponent<RectTransform>();
                vanguard.BackList = new GameObject[5];
                for (int i = 0; i < 5; i++) vanguard.BackList[i] = GvgButton(vanguard.ScrollContents, "BackMember" + (i + 1)).gameObject;
                vanguard.CloseBtn = GvgButton(vanguard.MainPanel, "VanguardCloseBtn");
                vanguard.ReloadBtn = GvgButton(vanguard.MainPanel, "VanguardReloadBtn");
                // SP, SPMax and the front and back UseSP values are Text components, while the
                // gauge and the blank notices are plain objects. The panel starts inactive.
                vanguard.SP = GvgChild(vanguard.MainPanel, "SP").AddComponent<Text>();
                vanguard.SPMax = GvgChild(vanguard.MainPanel, "SPMax").AddComponent<Text>();
                vanguard.SPGuage = GvgChild(vanguard.MainPanel, "SPGuage");
                vanguard.FrontUseSP = GvgChild(vanguard.FrontPanel, "FrontUseSP").AddComponent<Text>();
                vanguard.BlankTextFront = GvgChild(vanguard.FrontPanel, "BlankTextFront");
                vanguard.BackUseSP = GvgChild(vanguard.BackPanel, "BackUseSP").AddComponent<Text>();
                vanguard.BlankTextBack = GvgChild(vanguard.BackPanel, "BlankTextBack");
                vanguard.MainPanel.SetActive(false);

                // Two eternal slots per side, children of the UI canvas.
                main.lhsEternals = new[] { GvgChild(canvas, "LhsEternal1"), GvgChild(canvas, "LhsEternal2") };
                main.rhsEternals = new[] { GvgChild(canvas, "RhsEternal1"), GvgChild(canvas, "RhsEternal2") };
            };
        }

        /// <summary>A fighter: its actions, attack effects and skill cut-in, and the sprite sheet under Job/JobPosition/Job.</summary>
        static void GvgFighter(GameObject go)
        {
            // The object must already have Job/JobPosition/Job, or Find returns null and reading
            // gameObject throws. The sprite renderer is added before FrameOrder and SolderLoad.
            go.AddComponent<Animator>();
            go.AddComponent<ActionSpliter>();
            go.AddComponent<AttackEffectPlayer>();
            go.AddComponent<CutinPlayer>();
            var job = go.transform.Find("Job/JobPosition/Job").gameObject;
            job.AddComponent<SpriteRenderer>();
            job.AddComponent<FrameOrder>();
            job.AddComponent<SolderLoad>();
        }

        /// <summary>A chat or log row: name, time, text and icon.</summary>
        static GameObject GvgRow(GameObject parent, string name)
        {
            // Each row carries three texts, uiName, uiTime and uiText, and one uiIcon image.
            var row = GvgChild(parent, name);
            row.AddComponent<RectTransform>();
            foreach (var part in new[] { "uiName", "uiTime", "uiText" }) GvgChild(row, part).AddComponent<Text>();
            GvgChild(row, "uiIcon").AddComponent<Image>();
            return row;
        }

        static Button GvgButton(GameObject parent, string name)
        {
            return GvgChild(parent, name).AddComponent<Button>();
        }

        /// <summary>
        /// With worldPositionStays false, the child keeps its local transform values instead of
        /// having them changed to hold its world placement.
        /// </summary>
        static GameObject GvgChild(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
