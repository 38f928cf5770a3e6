/*
 * Builds the tutorial battle scene and drives its scripted stages. Init reads the player's name
 * from persisted parameters, shows the loading overlay and loads sprite rectangles from a JSON
 * file. It then spawns five ally units, one minion and one boss placed to the side, and after one
 * second hides the overlay and starts the dialogue. The other public methods are the later steps:
 * bringing in a wave, the allies' entry with speech balloons followed by the healer restoring the
 * player, and the stages of the special attack through samkinAtkManager. unitReady makes allyUnit
 * index 0 the player unit and index 4 the healer.
 */
using UnityEngine;
using System.Collections;
using Gemini;
using SingleCampaign;
using System.Collections.Generic;
using Battle;
using SingleCampaign.Structure;
using SixtySeconds;
using Aries;
using Aries.Common;
using Aries.FileManager;
using System.IO;
using System.Text;
using UnityEngine.UI;
using Boomlagoon.JSON;

public class NewShingunTutorialManager : MonoBehaviour
{
    public NewShingunTutorialMenuCtr menuCtr;
    public NewShingunTutorialTalkCtr tutorialCtr;
    public NewShingunTutorialSamkinAtkManger samkinAtkManager;

    public GameObject jobBase;
    public GameObject enemyZakoBase;
    public GameObject enemyBossBase;

    public GameObject enemyZakoUnit;
    public GameObject enemyBossUnit;

    public Texture2D[] unitImgs;
    public Sprite[] AttributeIcons;

    public LoadingTipsText TipsText; /// モバクィズバージョン

    /// <summary>
    /// Filled by soldierRectSet; the same list object is handed to every ally unit.
    /// </summary>
    private List<SoldierRect> solRectList = new List<SoldierRect>();
    /// <summary>
    /// Only its length is used here: five entries make five ally units.
    /// </summary>
    public MemberInfo[] unitData = new MemberInfo[5];
    public List<GameObject> allyUnit = new List<GameObject>();

    /// <summary>
    /// Stays at this default when no name arrives in the received parameters.
    /// </summary>
    public string userName = "user_name";


    /// <summary>
    /// Awake Method
    /// </summary>
    private void Awake()
    {

    }

    /// <summary>
    /// Start Method
    /// </summary>
    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Update Method
    /// </summary>
    private void Update()
    {
        
    }

    /// <summary>
    /// Reset Method
    /// </summary>
    private void Init () {
        TipsText.SetTips(string.Empty);
        getUserName();
        menuCtr.LoadingDispCtr();
        // The coroutine waits a second, so the synchronous setup below finishes before the overlay
        // is hidden and the tutorial starts.
        StartCoroutine(loadEnd());

        // Rectangles are loaded before the units are created, so each unit receives a populated
        // list.
        soldierRectSet();
        unitReady();
        enemyZakoCreate();
        enemyBossCreate();
    }

    /// <summary>
    /// user_page_name(herf)の情報を取得し、画面反映
    /// </summary>
    private void getUserName()
    {
        // When the parameters hold user_name, it is taken and removed, so a later read no longer
        // finds it.
        var parameters = SingletonMonoBehaviour<PersistentDataManager>.Instance.FindData<Dictionary<string, string>>("ReceivedParameter");
        if (parameters == null) { return; }

        if (parameters.ContainsKey("user_name"))
        {
            userName = parameters["user_name"];
            parameters.Remove("user_name");
        }
    }

    /// <summary>
    /// たんま感
    /// </summary>
    private IEnumerator loadEnd(float waitTime = 1f)
    {
        yield return new WaitForSeconds(waitTime);

        menuCtr.LoadingDispCtr(false);
        tutorialStart();
    }

    /// <summary>
    /// チュートリアルスタート
    /// </summary>
    private void  tutorialStart()
    {
        // Starts the first dialogue step, sets up the special-attack images and starts looping
        // battle music.
        tutorialCtr.NextTutorial();
        samkinAtkManager.jobImgSetting();

        Gemini.SoundManager.Instance.PlayBGM(SoundMapper.Solve("BGM_SC_BATTLE_MAP_1"), true);
    }

    /// <summary>
    /// アビリティボーナス用引数の設定
    /// prefab:JobCompane
    /// arg:jobId * 100000 + arg
    /// </summary>
    private void unitReady()
    {
        // One unit per unitData entry, parented under Lhs_1 to Lhs_5; each starts at full 10000 HP
        // and 200 SP.
        for (int i = 0; i < unitData.Length; i++)
        {
            GameObject clone = Instantiate(jobBase) as GameObject;
            allyUnit.Add(clone);

            GameObject target = GameObject.Find("Lhs_" + (i + 1));
            NewShingunTutorialUnitCtr unitCtr = clone.GetComponent<NewShingunTutorialUnitCtr>();

            unitCtr.solRect = solRectList;
            unitCtr.unitImg = unitImgs[i];
            unitCtr.hp = unitCtr.maxHP = 10000;
            unitCtr.sp = unitCtr.maxSP = 200;
            // Units 1 to 4 start with a full power gauge; the player's power stays as the prefab
            // sets it until SamkinAttackFull.
            if (i > 0) { unitCtr.power = 100; } /// インターセプターのみパフォーマンスゲージ満タングラフィックを反映
            
            // Index 0 is the player, with role icon 5 and the received user name; the other units
            // are fixed characters with role icons 1, 3, 2 and 4.
            if(i == 0)
            {
                unitCtr.setRoleIconID = 5;
                unitCtr.setName = userName;
                unitCtr.isPlayerUnit = true;
            }
            else if(i == 1)
            {
                unitCtr.setRoleIconID = 1;
                unitCtr.setName = "[将]伊達政宗";
            }
            else if(i == 2)
            {
                unitCtr.setRoleIconID = 3;
                unitCtr.setName = "[将]真田幸村";

            }
            else if(i == 3)
            {
                unitCtr.setRoleIconID = 2;
                unitCtr.setName = "[将]甲斐姫";

            }
            else if(i == 4)
            {
                unitCtr.setRoleIconID = 4;
                unitCtr.setName = "[将]望月千代女";
            }

            // Parented first so that lhsInit's scale and position are local to the slot; the final
            // x of -500 then replaces lhsInit's -5 until AllAllyUnitFrmIN returns units 1 to 4
            // there.
            clone.transform.parent = target.transform;
            lhsInit(clone);
            clone.transform.localPosition = new Vector3(-500, 113, 0);
        }
    }

    /// <summary>
    /// clone load
    /// </summary>
    /// <param name="clone"></param>
    private void lhsInit(GameObject clone)
    {
        // Names, scales and tags the unit; the position set here is overwritten by the caller.
        clone.name = "TutorialUnit";
        clone.transform.localScale = new Vector3(507, 507, 507);
        clone.transform.localPosition = new Vector3(-5, 113, 0);
        clone.tag = "SingleCampaign_Member";
    }
    /// <summary>
    /// 武将立ち絵の切り抜き反映と、FrameOrderコンポーネントへの画像配列反映
    /// </summary>
    private void soldierRectSet()
    {
        // Reads unity_files/json/sol_rect.json under the persistent data path as bytes and decodes
        // them as UTF-8; FileMode.Open requires the file to exist, otherwise the constructor
        // throws.
        string filePath = FileManager.GetPersistentDataPath(StringUtil.CombinePath(new string[] { "unity_files", "json", "sol_rect.json" }));
        string stringData = string.Empty;
        byte[] readBinary;

        Encoding encoding = System.Text.Encoding.GetEncoding("UTF_8");

        using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            BinaryReader bin = new BinaryReader(fs);

            readBinary = bin.ReadBytes((int)bin.BaseStream.Length);
            stringData = encoding.GetString(readBinary);
            bin.Close();
        }

        /// string is json data
        JSONArray testData;
        // An empty file leaves the rectangle list empty.
        if(!string.IsNullOrEmpty (stringData))
        {
            testData = JSONArray.Parse(stringData);
        }else
        {
            return;
        }

        // Each array element needs rect.x, rect.y, pivot.x, pivot.y, width and height; the rect
        // values, width and height are truncated to int.
        for (int i = 0; testData.Length > i; i++)
        {
            SoldierRect set = new SoldierRect();
            set.RectX = (int)testData[i].Obj.GetObject("rect").GetNumber("x");
            set.RectY = (int)testData[i].Obj.GetObject("rect").GetNumber("y");
            set.PivotX = (float)testData[i].Obj.GetObject("pivot").GetNumber("x");
            set.PivotY = (float)testData[i].Obj.GetObject("pivot").GetNumber("y");
            set.Width = (int)testData[i].Obj.GetNumber("width");
            set.Height = (int)testData[i].Obj.GetNumber("height");
            solRectList.Add(set);
        }
    }

    /// <summary>
    /// enemycloneZako set
    /// </summary>
    private void enemyZakoCreate()
    {
        // The minion starts at x 500 under Right and is moved to the centre by playNewWave(1).
        GameObject setParent = GameObject.Find("Right");
        GameObject clone = Instantiate(enemyZakoBase) as GameObject;
        enemyZakoUnit = clone;
        clone.transform.parent = setParent.transform;

        clone.name = "enemy_zako_test";
        clone.transform.localPosition = new Vector3(500, 0, 0);

        clone.transform.FindChild("AttrIcon").GetComponent<Image>().sprite = AttributeIcons[0];

        NewShingunTutorialEnemyCtr enemyCtr = clone.GetComponent<NewShingunTutorialEnemyCtr>();
        enemyCtr.IsBoss = false;
        enemyCtr.Name.text = "足軽[刀]";
        // HP, max HP and target HP are equal, so the enemy's first HPUpdate leaves the gauge full.
        enemyCtr.hp = enemyCtr.maxHP = enemyCtr.fixHp = 10000;
        enemyCtr.moneyValue = 1500;
        enemyCtr.expValue = 588f;

        // Scale is set after parenting, so it is local to Right.
        clone.transform.localScale = new Vector3(507, 507, 507);
        clone.tag = "SingleCampaign_Enemy";

    }

    /// <summary>
    /// enemycloneboss set
    /// </summary>
    private void enemyBossCreate()
    {
        // The boss is also created at start, at x 500 with scale 0.85, and only enters with wave
        // 2.
        GameObject setParent = GameObject.Find("Right");
        GameObject clone = Instantiate(enemyBossBase) as GameObject;
        enemyBossUnit = clone;
        clone.transform.parent = setParent.transform;

        clone.name = "enemy_boss_test";
        clone.transform.localPosition = new Vector3(500, 0, 0);
        clone.transform.localScale = new Vector3(0.85f,0.85f,0.85f);

        // Uses attribute icon 2, against icon 0 for the minion.
        clone.transform.FindChild("AttrIcon").GetComponent<Image>().sprite = AttributeIcons[2];

        NewShingunTutorialEnemyCtr enemyCtr = clone.GetComponent<NewShingunTutorialEnemyCtr>();
        enemyCtr.IsBoss = true;
        enemyCtr.Name.text = "織田信長";
        enemyCtr.hp = enemyCtr.maxHP = enemyCtr.fixHp = 10000;
        enemyCtr.moneyValue = 1500;
        enemyCtr.expValue = 588f;
        
        clone.tag = "SingleCampaign_Enemy";
    }

    /// <summary>
    /// Battle > EnemyWaveManager.Pop にて動作していたもの
    /// wave開始時の情報
    /// </summary>
    public void playNewWave(int waveCnt = 1)
    {
        // Every wave plays NextStep on the content canvas and dashes the player unit; only waves 1
        // and 2 move an enemy in.
        GameObject.Find("GameManager/Canvas/Contents").GetComponent<Animator>().Play("NextStep");
        this.allyUnit[0].GetComponent<NewShingunTutorialUnitCtr>().PlayNextStepDash();
        if (waveCnt == 1)
        {
            this.enemyZakoUnit.transform.localPosition = Vector3.zero;
        }
        else if (waveCnt == 2)
        {

            // Wave 2 activates the boss, places it at y -100, runs its entry sequence, shows wave
            // 2 of 2 and switches to boss music.
            this.enemyBossUnit.SetActive(true); 
            this.enemyBossUnit.transform.localPosition = new Vector3(0f, -100f, 0f);
            this.enemyBossUnit.GetComponent<NewShingunTutorialEnemyCtr>().BossAppearAnimeStart();

            menuCtr.HeaderWaveRenew(2, 2);
            Gemini.SoundManager.Instance.PlayBGM(SoundMapper.Solve("BGM_SC_BATTLE_MAP_BOSS"), true);
        }
    }

    /// <summary>
    /// チュートリアル：ユニット出現アニメーション
    /// </summary>
    public void AllAllyUnitFrmIN()
    {
        // Starts at 1 so the player unit is left in place; units 1 to 4 return to x -5 and play
        // the join animation from the start.
        for (int i = 1; i < this.allyUnit.Count; i++)
        {
            this.allyUnit[i].transform.localPosition = new Vector3(-5, 113, 0); //　一旦隠す
            this.allyUnit[i].transform.GetComponent<NewShingunTutorialUnitCtr>().ActionAnimator.Play("SC_job_PlayerJoinAnim", 0, 0);
        }

        System.Action actionMoveTo = () => {
            allyUnitsComment();
        };
        // Sequence: join animations now, balloons at 0.5 s, healer skill at 3.0 s, player HP
        // restored at 3.75 s.
        StartCoroutine(waitAnimation(0.5f, actionMoveTo));
    }

    /// <summary>
    /// wait animation time in with target func's action.
    /// </summary>
    /// <param name="action">func</param>
    /// <returns></returns>
    private IEnumerator waitAnimation(float time, System.Action action)
    {
        // Runs the action after the given seconds; unlike the enemy's version, it touches no HP
        // gauge.
        yield return new WaitForSeconds(time);
        action();
    }

    /// <summary>
    /// 登場時 コメント生成演出
    /// </summary>
    private void allyUnitsComment()
    {
        for (int i = 0; i < allyUnit.Count; i++)
        {
            // Each unit needs a ChatBalloonCommentEffect001 child that holds a Canvas with a
            // ChatBalloon.
            GameObject comment = this.allyUnit[i].transform.FindChild("ChatBalloonCommentEffect001").gameObject;
            ChatBalloon balloon = comment.transform.FindChild("Canvas").GetComponent<ChatBalloon>();
            string setWord = string.Empty;

            // Indexes above 4 get an empty line.
            switch (i)
            {
                case 0:
                    setWord = "<color=#ff0000> ！ </color>";
                    break;
                case 1:
                    setWord = "強え奴がいるな！";
                    break;
                case 2:
                    setWord = "俺も協力しよう！";
                    break;
                case 3:
                    setWord = "助太刀いたす！";
                    break;
                case 4:
                    setWord = "大丈夫！？";
                    break;
            }

            comment.SetActive(true);

            // The player's single mark uses size 28 and the allies' lines use 18; both the font
            // size and the best-fit maximum are set.
            if (i == 0)
            {
                balloon.TargetText.resizeTextMaxSize = balloon.TargetText.fontSize = 28;
            }
            else
            {
                balloon.TargetText.resizeTextMaxSize = balloon.TargetText.fontSize = 18;
            }
           
            balloon.TargetText.text = (string.Empty)+setWord;
            comment.GetComponent<Animator>().Play("ChatBalloonCommentEffect001");

            System.Action actionEnd = () => {
                comment.SetActive(false);
            };

            // Each balloon is hidden 2.5 s later.
            StartCoroutine(waitAnimation(2.5f, actionEnd));
        }

        System.Action actionMoveTo = () => {
            healerUnitAction();
        };
        // Runs once after the loop, at the same 2.5 s as the balloons close.
        StartCoroutine(waitAnimation(2.5f, actionMoveTo));
    }

    /// <summary>
    /// ヒーラー奥義
    /// </summary>
    private void healerUnitAction () {
        // Ally 4 plays its skill. 0.75 s later the player unit recovers its motion, returns to max
        // HP (undoing the scripted hit) and reruns FirstStatusSet.
        this.allyUnit[4].transform.GetComponent<NewShingunTutorialUnitCtr>().ActionAnimator.Play("SC_job_skill");

        System.Action actionEnd = () => {
            NewShingunTutorialUnitCtr playerCtr = this.allyUnit[0].transform.GetComponent<NewShingunTutorialUnitCtr>();
            playerCtr.motionRecovery();
            playerCtr.hp = playerCtr.maxHP;
            playerCtr.FirstStatusSet();
        };

        StartCoroutine(waitAnimation(0.75f, actionEnd));
    }

    /// <summary>
    /// 全志望パフォーマンスゲージMAX
    /// </summary>
    public void SamkinAttackFull()
    {
        // Fills the player's power to 100, reapplies its status and passes the value to the
        // special-attack gauge.
        NewShingunTutorialUnitCtr playerCtr = this.allyUnit[0].GetComponent<NewShingunTutorialUnitCtr>();
        playerCtr.power = 100;
        playerCtr.FirstStatusSet();
        samkinAtkManager.gaugeRenew(playerCtr.power);

        Gemini.SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_01"));
    }

    /// <summary>
    /// 全志望準備
    /// </summary>
    public void SamkinAttackReady()
    {
        // Shows the ready-button animation and the diamond display.
        samkinAtkManager.gaugeAnimeRenew("SamkinAttackReadyShowButtonAnim");
        Gemini.SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_PowerGueageWrapper"));
        samkinAtkManager.DiamondDispCtr(true);
    }

    /// <summary>
    /// 全志望　発動時
    /// </summary>
    public void SamkinAttackBusyouSelect()
    {
        // Shows the general cards with both auras; samkinAtkManager.BugRecovery_selectIcon runs
        // 0.3 s later.
        samkinAtkManager.gaugeAnimeRenew("SamkinAttackReadyShowGeneralsAnim");
        samkinAtkManager.cardAuraA.SetActive(true);
        samkinAtkManager.cardAuraB.SetActive(true);
        Gemini.SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_SamkinAttackReadyShowGeneralsAnim"));

        StartCoroutine(
            waitAnimation(0.3f, () =>
            {
                samkinAtkManager.BugRecovery_selectIcon();
            })
        );
    }

    /// <summary>
    /// 全志望　開始
    /// </summary>
    public void SamkinAttackAnimeStart()
    {
        samkinAtkManager.AnimeStart();
    }

    /// <summary>
    /// spose扱い
    /// </summary>
    public void StopBGM()
    {
        // Does nothing when no background music has been played.
        var bgmName = Gemini.SoundManager.Instance.LastPlayedBackNameOfBGM;
        if (string.IsNullOrEmpty(bgmName))
        {
            return;
        }
        Gemini.SoundManager.Instance.StopBGM(bgmName);
    }
}
