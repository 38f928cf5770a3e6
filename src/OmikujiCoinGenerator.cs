/*
 * Spawns at most one coin per CoinGenerateON call and shows the coin feedback UI. After arming, a
 * random 1–4 second countdown starts once omikujiCollect.speedPt1 turns positive. When it expires,
 * a coin is instantiated under this object with its cameras and targets wired in, and a sound
 * plays. The same object also places and animates the pickup icon and a "+N両" label, and a
 * coroutine hides the label after a delay. The last spawned coin is kept so CoinDelete can destroy
 * it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Gemini;

public class OmikujiCoinGenerator : MonoBehaviour {

    public OmikujiCollect omikujiCollect;
    public OmikujiCoinCtr coin_base;
    public GameObject getMoveTrgObj;
    public Camera mainCamera;
    public Camera uiCamera;
    public Image iconCoin;

    public GameObject objGetCoinNum;
    
    bool isGenerate = false;
    private float passTime;
    private float createTime;
    public int coinType;
    public int getCoinNum;

    private GameObject createCoinObj;
        
    // 獲得コイン数加算アニメ
    private Text textGetCoinNum;
    private Animator aniGetCoinNum;
    private bool isCountdownStart = false;
    /// <summary>
    /// x positions for the gain label, indexed by the draw number minus one: draw 1 uses -56 and
    /// draw 6 uses 350.
    /// </summary>
    private float[] posGetGoinNum = new float[] { -56f, 24f, 104f, 184f, 263.5f, 350f }; // 1, 2, 3, 4, 5, 6 回目
    private float posGetCoinNumBaseY;
    private Coroutine hideCoroutine;

	// Use this for initialization
	void Start () {
        // Looks up the child text and animator once. The label's starting y is stored here so each
        // later display is placed relative to it rather than to the last shifted position.
        textGetCoinNum = objGetCoinNum.transform.FindChild("text_getCoinNum").GetComponent<Text>();
        aniGetCoinNum = objGetCoinNum.GetComponent<Animator>();
        posGetCoinNumBaseY = objGetCoinNum.transform.localPosition.y;

        // コイン取得アイコン非表示
        CoinGetIconHide();

        objGetCoinNum.SetActive(false);
    }
	
	// Update is called once per frame
	void Update () {
        intervalWork();
    }

    /// <summary>
    /// コイン生成フラグをON
    /// </summary>
    public void CoinGenerateON()
    {
        // Arms generation with a fresh random delay in seconds. The countdown does not run until
        // intervalWork sees a positive speedPt1.
        isGenerate = true;
        createTime = Random.Range(1.0f, 4.0f);
        passTime = 0f;

        // フラグ初期化
        isCountdownStart = false;
    }

    /// <summary>
    /// 生成間隔調整
    /// </summary>
    void intervalWork()
    {
        if (isGenerate)
        {
            // The countdown is latched, so once speedPt1 has been positive the timer keeps running
            // even if speedPt1 later drops to zero.
            if (isCountdownStart == false && omikujiCollect.speedPt1 > 0f)
            {
                isCountdownStart = true;
            }
            
            if (isCountdownStart)
            {
                passTime += Time.deltaTime;

                // Example: createTime 2.5 at 60 fps is reached after about 150 frames. The state
                // is then reset and one coin spawns.
                if (passTime >= createTime)
                {
                    passTime = 0f;
                    // Clearing isGenerate here limits each arming to a single coin; another
                    // CoinGenerateON is needed for the next one.
                    isGenerate = false;

                    // フラグ初期化
                    isCountdownStart = false;

                    coinGenerate();
                }
            }
        }
    }

    /// <summary>
    /// コイン生成
    /// </summary>
    void coinGenerate()
    {
        Vector3 posCoinDef = new Vector3(0.7f, 0.3f, 0f);

        // The clone is parented and placed by local position, so spawn point (0.7, 0.3) is
        // relative to this generator.
        OmikujiCoinCtr instance = Instantiate(coin_base, Vector3.zero, Quaternion.identity) as OmikujiCoinCtr;
        instance.gameObject.transform.parent = this.gameObject.transform;
        instance.transform.name = "coin_obj";
        instance.transform.localPosition = posCoinDef;
        instance.omikujiCollect = this.omikujiCollect;
        // Speed is copied from omikujiCollect at spawn time; later changes to coinMoveSpeed do not
        // affect a coin already moving.
        instance.moveSpeed = omikujiCollect.coinMoveSpeed;
        instance.coinType = coinType;
        instance.trgMoveParent = getMoveTrgObj;
        instance.mainCamera = mainCamera;
        instance.uiCamera = uiCamera;

        // Only the newest coin is tracked, so CoinDelete acts on that one.
        this.createCoinObj = instance.gameObject;

        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GACHA_10"));
    }

    /// <summary>
    /// コイン生成削除
    /// </summary>
    public void CoinDelete()
    {
        // Unity's null test treats a destroyed object as null, so a repeat call after the coin is
        // gone skips Destroy.
        if (createCoinObj != null)
        {
            Destroy(this.createCoinObj.gameObject);
        }
    }

    /// <summary>
    /// コイン取得アイコン表示
    /// </summary>
    /// <param name="trgIcon">コイン取得アイコン表示位置決め基準オブジェクト</param>
    public void CoinGetIconDisp(GameObject trgIcon)
    {
        // The icon takes the target's x (shifted by 0.005) and z but keeps its own y, so it stays
        // on a fixed row.
        iconCoin.transform.position = new Vector3(trgIcon.transform.position.x - 0.005f, iconCoin.transform.position.y, trgIcon.transform.position.z);
        iconCoin.gameObject.SetActive(true);
        // Playing from normalised time 0 restarts the animation even if it is already showing.
        iconCoin.GetComponent<Animator>().Play("IconCoinGetAni", 0, 0f);
    }

    /// <summary>
    /// コイン取得アイコン非表示
    /// </summary>
    public void CoinGetIconHide()
    {
        iconCoin.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// 獲得コイン数表示
    /// </summary>
    /// <param name="nowOmikujiNum">何回目のおみくじ</param>
    public void GetCoinNumDisp(int nowOmikujiNum = 0)
    {
        // A zero or negative getCoinNum shows nothing and leaves any running hide timer alone.
        if (getCoinNum > 0)
        {
            objGetCoinNum.SetActive(true);
            textGetCoinNum.text = "+" + getCoinNum + "両";
            
            if (coinType == 1)
            {
               // coinType 1 gives white text and 2 yellow; other values keep the colour from the
               // previous display.
               textGetCoinNum.color = Color.white;
            }
            else if (coinType == 2)
            {
                textGetCoinNum.color = Color.yellow;
            }

            aniGetCoinNum.Play("GetCoinNum", 0, 0f);

            // nowOmikujiNum must be 1–6 to index the table; for example, 3 puts the label at x 104
            // and 40 below the stored base y.
            Vector3 posGetCoinNum = new Vector3(posGetGoinNum[nowOmikujiNum -1], posGetCoinNumBaseY - 40f, objGetCoinNum.transform.localPosition.z);
            objGetCoinNum.transform.localPosition = posGetCoinNum;

            // Any pending hide is stopped before a new one starts, so the label stays up for a
            // full 2 seconds after the latest call.
            if (hideCoroutine != null)
            {
                StopCoroutine(hideCoroutine);
            }
            hideCoroutine = StartCoroutine(GetCoinNumHide(2f));
        }
    }

    /// <summary>
    /// 獲得コイン数非表示
    /// </summary>
    /// <param name="waitTime"></param>
    /// <returns></returns>
    IEnumerator GetCoinNumHide(float waitTime = 1f)
    {
        // 指定した時間待機
        yield return new WaitForSeconds(waitTime);

        // Hides the label after waitTime seconds; GetCoinNumDisp passes 2.
        objGetCoinNum.SetActive(false);
    }
}
