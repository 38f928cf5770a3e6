/*
 * Drives one spawned coin. Each frame it drifts left until it passes a fixed x, and is then
 * removed through omikujiCollect. Once CoinGet is called, the coin moves into the UI camera's
 * space under trgMoveParent and homes on trgMoveObj. When it arrives it shows the pickup icon and
 * is removed.
 */
using UnityEngine;

public class OmikujiCoinCtr : MonoBehaviour {

    public OmikujiCollect omikujiCollect;
    public SpriteRenderer coinMini;
    public SpriteRenderer coinBig;
    public int coinType;

    public float moveSpeed;
    bool isGet = false;

    public GameObject trgMoveObj;
    public GameObject trgMoveParent;
    public Camera mainCamera;
    public Camera uiCamera;

    private float desX = -0.7f;

    public float moveSpeed2 = 2.0f;

	// Use this for initialization
	void Start () {

        // coinType 1 shows the small sprite and 2 the large one; any other value leaves both
        // objects as they were.
        if (coinType == 1)
        {
            coinMini.gameObject.SetActive(true);
            coinBig.gameObject.SetActive(false);
        }
        else if (coinType == 2)
        {
            coinMini.gameObject.SetActive(false);
            coinBig.gameObject.SetActive(true);
        }
	}
	
	// Update is called once per frame
	void Update () {

        coinMove();
        destroyCheck();
	}

    void coinMove()
    {        
        // 前進移動
        if (isGet == false)
        {
            // Before pickup the coin moves left at moveSpeed world units per second, scaled by
            // frame time.
            transform.position += Vector3.left * moveSpeed * Time.deltaTime;
        }
        else
        {
            // コイン貯金箱に向かう
            // 移動先座標
            Vector3 vecTrgMoveObj = (trgMoveObj.transform.position  - transform.position);
			// Normalising makes the step length independent of distance. At moveSpeed2 2.0 and 60
			// fps each step is about 0.033. That is shorter than the 0.05 arrival radius, so the
			// coin lands inside it and does not jump past.
			vecTrgMoveObj = vecTrgMoveObj.normalized;

            transform.position += vecTrgMoveObj * moveSpeed2 * Time.deltaTime;

            float dist = Vector3.Distance(transform.position, trgMoveObj.transform.position);
            // Arrival triggers the icon through omikujiCollect.ocg and then removal, so this
            // branch ends the coin's life.
            if (dist <= 0.05f)
            {
                // コイン取得アイコン表示
                omikujiCollect.ocg.CoinGetIconDisp(trgMoveObj);

                // オブジェクト削除
                omikujiCollect.CoinDelete();
            }
        }        
    }

    void destroyCheck()
    {
        // Runs every frame, even after pickup. At that point the coin's world x is in the UI
        // camera's space, so the same -0.7 limit is tested there.
        if (this.transform.position.x <= desX)
        {
            omikujiCollect.CoinDelete();
        }
    }

    public void CoinGet()
    {
        // isGet switches coinMove to the homing branch from the next Update.
        isGet = true;

        // Turning off the collider stops the coin from being picked again while it flies to the
        // target.
        this.transform.GetComponent<CircleCollider2D>().enabled = false;

        // スクリーン座標を作る
        Vector3 screenPos = mainCamera.WorldToScreenPoint(this.transform.position);

        // モバイルカメラのワールド座標へ変換
        Vector3 mobilpos = uiCamera.ScreenToWorldPoint(screenPos);

        // スクリーン座標がモバイルのワールド座標に変更
        this.transform.parent = trgMoveParent.transform;
        this.transform.localPosition = Vector3.zero;
        // The screen point is taken from the main camera and turned into a UI camera world point,
        // so the coin keeps its on-screen spot. Only z is then replaced by the parent's depth.
        this.transform.position = new Vector3(mobilpos.x, mobilpos.y, trgMoveParent.transform.position.z);

        // レイヤーをUIに所属を変更
        this.gameObject.layer = LayerMask.NameToLayer("UI");
        // The root and both sprite children move to the UI layer; setting only the root layer
        // would leave the children on their old layer.
        coinBig.gameObject.layer = LayerMask.NameToLayer("UI");
        coinMini.gameObject.layer = LayerMask.NameToLayer("UI");
    }
}
