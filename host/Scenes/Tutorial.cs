/*
 * Registers the tutorial's unit and enemy prefab builders and the scene builder. The scene builder
 * loads the three prefabs by the keys registered above into the manager. It then creates the talk
 * controller and the team-attack manager. Their object arrays come from TutorialObjects, named by
 * index from 0.
 */
using UnityEngine;

namespace Host
{
    public static partial class SceneTable
    {
        /// <summary>
        /// The New-Shingun tutorial, asset-bundle scene `SingleCampaign_tutorial`: the manager, the guide's
        /// talk, the team attack, the unit and enemy prefabs, and the inspector arrays the steps index,
        /// as blank entries.
        /// </summary>
        static partial void RegisterTutorial()
        {
            // The unit prefab must already contain Job/JobPosition/Job and
            // ChatBalloonCommentEffect001/Canvas/Text. A missing path makes Find return null, and
            // the .gameObject or AddComponent call after it would then throw.
            Engine.Prefabs["SingleCampaign_tutorial/TutorialUnit"] = go =>
            {
                var unit = go.AddComponent<NewShingunTutorialUnitCtr>();
                // Five role icon slots, all null.
                unit.roleIcons = new Sprite[5];
                var job = go.transform.Find("Job/JobPosition/Job").gameObject;
                job.AddComponent<SpriteRenderer>();
                job.AddComponent<FrameOrder>();
                unit.playerLoad = job.AddComponent<NewShingunTutorialPlayerLoad>();
                var comment = go.transform.Find("ChatBalloonCommentEffect001").gameObject;
                // ChatBalloon goes on the Canvas node, and its TargetText is the Text on that
                // node's Text child.
                var balloon = comment.transform.Find("Canvas").gameObject.AddComponent<SingleCampaign.ChatBalloon>();
                balloon.TargetText = balloon.transform.Find("Text").gameObject.AddComponent<UnityEngine.UI.Text>();
                // The balloon is wired first and then hidden.
                comment.SetActive(false);
            };
            // The small-fry and boss prefabs get the same controller component.
            Engine.Prefabs["SingleCampaign_tutorial/EnemyZako"] = go => go.AddComponent<NewShingunTutorialEnemyCtr>();
            Engine.Prefabs["SingleCampaign_tutorial/EnemyBoss"] = go => go.AddComponent<NewShingunTutorialEnemyCtr>();

            Engine.Scenes["SingleCampaign_tutorial"] = () =>
            {
                var manager = new GameObject("TutorialManager").AddComponent<NewShingunTutorialManager>();
                // These keys match the three prefab builders registered above.
                manager.jobBase = Resources.Load<GameObject>("SingleCampaign_tutorial/TutorialUnit");
                manager.enemyZakoBase = Resources.Load<GameObject>("SingleCampaign_tutorial/EnemyZako");
                manager.enemyBossBase = Resources.Load<GameObject>("SingleCampaign_tutorial/EnemyBoss");
                manager.unitImgs = new Texture2D[5];
                // Five blank 512×512 textures, one per unit.
                for (int i = 0; i < 5; i++) manager.unitImgs[i] = new Texture2D(512, 512);
                manager.AttributeIcons = new Sprite[3];
                for (int i = 1; i <= 5; i++) new GameObject("Lhs_" + i);
                new GameObject("Right");
                // Builds GameManager/Canvas/Contents through OmikujiChild and adds an Animator to
                // the innermost node.
                OmikujiChild(OmikujiChild(new GameObject("GameManager"), "Canvas"), "Contents").AddComponent<Animator>();
                var drops = new GameObject("DropArea");
                OmikujiChild(drops, "MoneyDrop");
                OmikujiChild(drops, "EXPDrop");
                new GameObject("Menu").AddComponent<NewShingunTutorialMenuCtr>();
                new GameObject("LoadingTips").AddComponent<SingleCampaign.LoadingTipsText>();

                var talk = new GameObject("TalkCtr").AddComponent<NewShingunTutorialTalkCtr>();
                talk.serifuData = new string[30];
                // All 30 lines are filled with empty strings rather than left null. faceData below
                // stays at the enum's default value for all 30 entries.
                for (int i = 0; i < 30; i++) talk.serifuData[i] = "";
                talk.faceData = new NewShingunTutorialTalkCtr.MikaFaceType[30];
                talk.mikaImages = new Sprite[6];
                talk.fukidasiImages = new Sprite[5];
                // Counts per array: 7 focus objects, 3 markers, 2 face parts, 6 buttons and 3
                // skill buttons.
                talk.focusFrontObj = TutorialObjects(talk.gameObject, "focusFrontObj", 7);
                talk.focusMarkers = TutorialObjects(talk.gameObject, "focusMarkers", 3);
                talk.mikaParts = TutorialObjects(talk.gameObject, "mikaParts", 2);
                talk.bts = TutorialObjects(talk.gameObject, "bts", 6);
                talk.skillBts = TutorialObjects(talk.gameObject, "skillBts", 3);
                // Each of the three skill buttons gets its own NewShingunTutorialSkillBt.
                foreach (var skill in talk.skillBts) skill.AddComponent<NewShingunTutorialSkillBt>();

                var samkin = new GameObject("SamkinAttack").AddComponent<NewShingunTutorialSamkinAtkManger>();
                // Five joined-member objects and five blank 512×512 card textures; genderInfor
                // stays five null sprites.
                samkin.joinedMembers = TutorialObjects(samkin.gameObject, "joinedMembers", 5);
                samkin.busyouAllCards = new Texture2D[5];
                for (int i = 0; i < 5; i++) samkin.busyouAllCards[i] = new Texture2D(512, 512);
                samkin.genderInfor = new Sprite[5];
            };
        }

        /// <summary>
        /// Makes count objects through OmikujiChild, named with the index from 0; a count of 3 with
        /// name bts gives bts0, bts1, bts2.
        /// </summary>
        static GameObject[] TutorialObjects(GameObject parent, string name, int count)
        {
            var objects = new GameObject[count];
            for (int i = 0; i < count; i++) objects[i] = OmikujiChild(parent, name + i);
            return objects;
        }
    }
}
