/*
 * Pages through a 3-row by 8-column grid of images by swiping or by arrow buttons. A swipe or
 * arrow press first moves the cell cursor in imgMap, which is clamped at the edges. Each frame
 * after that, scrollContents steps toward the stored scroll coordinate for the new row or column
 * until its rounded position matches. Steps pause while the target cell's image is still loading
 * through its BackImageLoader. On arrival, every other cell's image is released, the touch arrows
 * and map icon are refreshed, and the arrow buttons are shown only at cell (0, 1). Input is
 * ignored until the first centre image has a texture.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class ScrollViewManager : MonoBehaviour
{
	// スワイプ検出用定数
	private const float FLICK_DISTANCE = 30.0f;

    private Vector2 delta = new Vector2(0f, 0f);
    /// <summary>
    /// Direction of the current swipe or arrow press; it is reset to no when a scroll finishes.
    /// </summary>
    public flick touchFlick;
    private Vector2 touchPosi = new Vector2(0f, 0f);
    private float prevX, prevY;
    /// <summary>
    /// isDown marks a held press, and isSwitch marks a press that has not yet moved the cursor.
    /// </summary>
    private bool isDown;
    /// <summary>
    /// isGetMouseButtonUP is set when a swipe is released after choosing a direction. It keeps the
    /// automatic scroll running and blocks new touches until arrival.
    /// </summary>
    private bool isGetMouseButtonUP, isSwitch;
    /// <summary>
    /// The two flick flags lock a press to one axis. isButton blocks touch handling between an
    /// arrow button's down and up events.
    /// </summary>
    private bool isStartUpDownFlick, isStartRightLeftFlick, isButton;
    /// <summary>
    /// isStartButton keeps a button-driven scroll running. isList marks its first frame, when the
    /// cursor still has to be moved.
    /// </summary>
    private bool isList, isStartButton;

    public float flickSpeed = 0.1f;
    public GameObject scrollContents;
    public GameObject[] imgObjListTop;
    public GameObject[] imgObjListCenter;
    public GameObject[] imgObjListBottom;

    public Image[] touchImage;

    public bool isStart;
    private float limit = 10f;

    private float centerPosi;
    private float distance;
    private float setLocalPosition;
    /// <summary>
    /// Target local x per column and local y per row of scrollContents, indexed through
    /// flickPosiNum.
    /// </summary>
    public float[] scrollPositionX;
    public float[] scrollPositionY;
    private int[] moveNum = new int[3];
    private int[] moveObj = new int[3];

    /// <summary>
    /// Row or column index of the cell being scrolled to, set by SetScroll after the cursor has
    /// moved.
    /// </summary>
    private int flickPosiNum;
    private bool isResetPosition = true;

    // 上下左右ボタン
    private int topImageNum;
    private int centerImageNum;
    private int buttomImageNum;

    TimeSpan allowTime = new TimeSpan(0, 0, 1);

    public bool isPushReloadButton;

    TimeSpan pastTime;
    DateTime  reloadTime;
        
	/// <summary>
	/// Directions for swipes and arrow buttons; no means no move is active.
	/// </summary>
	public enum flick
	{
		up,		// 上
		right,	// 右
		down,	// 下
		left,	// 左
		no		// 無
	}
	
    /*            タッチパネルイメージマップ管理            */
    [Serializable]
    public class ImageMap
    {
        /// <summary>
        /// mapPositionX is indexed by numX (0–7) and mapPositionY by numY (0–2). Together they give
        /// the map icon's anchored position for the current cell.
        /// </summary>
        public float[] mapPositionX;
        public float[] mapPositionY;
        public RectTransform imageMapIcon;
        public int numX;
        public int numY;

        public void Init()
        {
            // Places the map icon at the inspector's starting cell before the first frame runs.
            imageMapIcon.anchoredPosition =
                new Vector2(mapPositionX[numX], mapPositionY[numY]);
        }

        public void SetPositionNum()
        {
            // Same placement as Init, run after each finished scroll so the icon follows the
            // updated cursor.
            imageMapIcon.anchoredPosition =
                new Vector2(mapPositionX[numX], mapPositionY[numY]);
        }
    }

    public ImageMap imgMap;

    /*         上下左右ボタン管理            */
    [Serializable]
    public class ArrorButton
    {
        public GameObject[] arrorBtnImg;
        /// <summary>
        /// Stays true until Update first shows the arrows once the start image has loaded.
        /// </summary>
        public bool isStartBtn = true;

        public void ActiveFalseObj()
        {
            for (int i = 0; i < arrorBtnImg.Length; i ++)
            {
                arrorBtnImg[i].SetActive(false);
            }
        }

        public void ActiveTureObj()
        {
            for (int i = 0; i < arrorBtnImg.Length; i ++)
            {
                arrorBtnImg[i].SetActive(true);
            }
        }
    }

    public ArrorButton arrorBtn;
    
    /* ====================================================================== */
	void Awake()
    {
        // Runs before Start, so the touch arrows pointing off the grid are hidden from the first
        // frame.
        CheckActiveNoButton(imgMap.numX, imgMap.numY);
    }

    /* ====================================================================== */
	void Start()
    {
        imgMap.Init();

        // Only the first centre image is loaded at start; other cells load on demand when a scroll
        // reaches them.
        imgObjListCenter[0].GetComponent<BackImageLoader>().Load();
    }
	
    /* ====================================================================== */
    void Update()
    {
        if (!isStart)
        {
            // Input is held back until that first image has a texture.
            if(imgObjListCenter[0].GetComponent<UITexture>().mainTexture != null)
            {
                isStart = true;
            }
        }
        
        if (isStart)
        {
            // The arrow buttons are shown once, on the first frame after loading, and are then
            // governed by FadeButton.
            if (arrorBtn.isStartBtn)
            {
                arrorBtn.ActiveTureObj();
                arrorBtn.isStartBtn = false;
            }

            // Touch is polled only when no arrow button is held and no released swipe is still
            // scrolling.
            if (!isButton)
            {
                if (!isGetMouseButtonUP)
                {
                    TouchPosition();
                }
            }

            if (isGetMouseButtonUP)
            {
                if (touchFlick == flick.up || touchFlick == flick.down)
                {
                    // While a released swipe scrolls, the target is chosen per frame on the
                    // flick's axis, using scrollPositionY for vertical moves and scrollPositionX
                    // for horizontal ones.
                    SetScrollAutoInPosition(scrollPositionY[flickPosiNum], scrollContents.transform.localPosition);
                }
                else
                {
                    SetScrollAutoInPosition(scrollPositionX[flickPosiNum], scrollContents.transform.localPosition);
                }
            }

            // A button-driven scroll advances once per frame until OnClickButton clears
            // isStartButton.
            if (isStartButton)
            {
                OnClickButton(touchFlick);
            }
        }
    }

    void TouchPosition()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (!isGetMouseButtonUP)
            {
                if (!isStartButton)
                {
                    // A new press records the pointer start and hides the touch arrows. Presses
                    // during a button-driven scroll are ignored.
                    delta.x = 0;
                    delta.y = 0;
                    prevX = Input.mousePosition.x;
                    prevY = Input.mousePosition.y;
                    isDown = true;
                    isSwitch = true;
                    ObjectEnabled(touchImage, false);
                }
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (!isGetMouseButtonUP)
            {
                if (!isStartButton)
                {
                    isDown = false;
                    isSwitch = false;
                    // A release only starts the automatic scroll if the press had locked an axis;
                    // a short tap instead shows the touch arrows again.
                    if ((isStartUpDownFlick || isStartRightLeftFlick))
                    {
                        isGetMouseButtonUP = true;
                    }

                    isStartUpDownFlick = false;
                    isStartRightLeftFlick = false;
                    if (!isGetMouseButtonUP)
                    {
                        ObjectEnabled(touchImage, true);
                    }
                }
            }
        }

        if (isDown && !isGetMouseButtonUP)
        {
            // delta is start minus current, so moving the pointer down the screen makes delta.y
            // positive.
            delta.x = prevX - Input.mousePosition.x;
            delta.y = prevY - Input.mousePosition.y;
           
            // Example: press at (100, 200), drag to (110, 160). delta is (-10, 40); |40| passes
            // the threshold of 30 and beats |−10|, so the flick is up.
            if (Mathf.Abs(delta.x) > FLICK_DISTANCE || Mathf.Abs(delta.y) > FLICK_DISTANCE)
            {
                // 上下スクロール
                if (!isStartRightLeftFlick)
                {
                    if (Mathf.Abs(delta.x) < Mathf.Abs(delta.y))
                    {
                        if (0.0f < delta.y)
                        {
                            touchFlick = flick.up;
                        }
                        else
                        {
                            touchFlick = flick.down;
                        }

                        isStartUpDownFlick = true;
                    }
                }

                // 左右スクロール
                if (!isStartUpDownFlick)
                {
                    if (Mathf.Abs(delta.y) < Mathf.Abs(delta.x))
                    {
                        if (0.0f < delta.x)
                        {
                            touchFlick = flick.right;
                        }
                        else
                        {
                            touchFlick = flick.left;
                        }

                        isStartRightLeftFlick = true;
                    }
                }
                    
                // isSwitch limits this block to the first frame past the threshold. The cursor
                // moves and the target index is taken once per press, however long the drag goes
                // on.
                if (isSwitch)
                {
                    ObjectEnabled(touchImage, false);
                    MapPositionCount();
                    SetScroll(touchFlick);
                    isSwitch = false;
                }
            }
        }
    }

    /* ********************************************************************* */
    /* スクロール                                                            */
    /* ********************************************************************* */
    /* ====================================================================== */
    void SetScroll(flick flickName)
    {
        // Takes the target index from the cursor after MapPositionCount has already moved it: numY
        // for vertical moves and numX for horizontal ones.
        moveNum = new int[3];

        switch (flickName)
        {
            case flick.no:
                break;
            case flick.up:
                flickPosiNum = imgMap.numY;
                break;
            case flick.down:
                flickPosiNum = imgMap.numY;
                break;
            case flick.right:
                flickPosiNum = imgMap.numX;
                break;
            case flick.left:
                flickPosiNum = imgMap.numX;
                break;
        }
    }

    /* ====================================================================== */
    void SetScrollAutoInPosition(float scrollList, Vector2 localPosition)
    {
        // Compares the current coordinate on the flick's axis, rounded to a whole number, with the
        // target. An exact match ends the scroll.
        double x, y, moveObject;
        moveObject = 0;

        var txt = scrollContents.transform.localPosition;

        x = txt.x;
        y = scrollContents.transform.localPosition.y;

        if (touchFlick == flick.up || touchFlick == flick.down)
        {
            setLocalPosition = localPosition.y;
            // Example: y 450.4 toward 600 gives 450 and distance 150. MoveObject then steps to
            // 550, then to 600, and the next frame finds distance 0.
            moveObject = Math.Round(setLocalPosition);

            distance = Vector3.Distance(new Vector3(0, (float)moveObject, 0), new Vector3(0, scrollList, 0));
        }
        else
        {
            setLocalPosition = localPosition.x;
            moveObject = Math.Round(setLocalPosition);

            distance = Vector3.Distance(new Vector3((float)moveObject, 0, 0), new Vector3(scrollList, 0, 0));
        }

        // On arrival, images away from the current cell are released, input state resets, the
        // touch arrows and map icon are refreshed, and the content is snapped to whole-number x
        // and y.
        if (distance == 0.0f)
        {
            hideOtherImages();
            touchFlick = flick.no;
            isGetMouseButtonUP = false;
            ObjectEnabled(touchImage, true);
            imgMap.SetPositionNum();
            scrollContents.transform.localPosition = new Vector2((float)Math.Round(x), (float)Math.Round(y));
            FadeButton();  
        }
        else
        {
            MoveObject((float)moveObject, scrollList, txt.x, txt.y);
        }
    }

    GameObject getNextImageObject()
    {
        GameObject imageObject = null;
        // Picks the row list by numY and the column by numX. A numY outside 0–2 returns null, and
        // MoveObject then does nothing.
        if( imgMap.numY == 0 ) {
            // top
            imageObject = imgObjListTop[imgMap.numX];
        }
        else if( imgMap.numY == 1 ) {
            // center
            imageObject = imgObjListCenter[imgMap.numX];
        }
        else if( imgMap.numY == 2 ) {
            // bottom
            imageObject = imgObjListBottom[imgMap.numX];
        }
        return imageObject;
    }

    void MoveObject(float position, float endPosition, float x, float y)
    {
        GameObject imgMore = getNextImageObject();

        if(imgMore == null){
            return;
        }

        BackImageLoader loader = imgMore.GetComponent<BackImageLoader>();
        
        // A target without a texture stops the step. Loading starts unless already in progress, so
        // the scroll resumes on a later frame once the image is ready.
        if(imgMore.GetComponent<UITexture>().mainTexture == null)
        {
            if(!loader.IsLoading)
            {
                loader.Load();
            }
            return;
        }
        
        // Steps are fixed per frame and not scaled by frame time: at most 100 units vertically and
        // 60 horizontally.
        if (touchFlick == flick.up || touchFlick == flick.down)
        {
            scrollContents.transform.localPosition = Vector3.MoveTowards(new Vector3(x, position, 0f), new Vector3(x, endPosition, 0f), 100f);
        }
        else
        {
            scrollContents.transform.localPosition = Vector3.MoveTowards(new Vector3(position, y, 0f), new Vector3(endPosition, y, 0f), 60f);
        }
    }

    /* ********************************************************************* */
    /* ボタン                                                        */
    /* ********************************************************************* */
    void OnClickButton(flick clickBtnName)
    {
        double moveObject = 0;
        float scrollList = 0;
     
        var txt = scrollContents.transform.localPosition;

        float _x = txt.x;
        float _y = scrollContents.transform.localPosition.y;

        // Done on the first frame only, like the swipe's isSwitch block: move the cursor, then
        // take the target index.
        if (isList)
        {
            isList = false;
            ObjectEnabled(touchImage, false);
            MapPositionCount();
            SetScroll(clickBtnName);
        }

        switch (clickBtnName)
        {
            case flick.no:
                scrollList = 0;
                break;
            case flick.up:
                scrollList = scrollPositionY[flickPosiNum];
                break;
            case flick.down:
                scrollList = scrollPositionY[flickPosiNum];
                break;
            case flick.right:
                scrollList = scrollPositionX[flickPosiNum];
                break;
            case flick.left:
                scrollList = scrollPositionX[flickPosiNum];
                break;
        }

        // The axis here comes from touchFlick, which DownButton set to the same direction passed
        // in as clickBtnName.
        if (touchFlick == flick.up || touchFlick == flick.down)
        {
            moveObject = Math.Round(_y);
            distance = Vector3.Distance(new Vector3(0, (float)moveObject, 0), new Vector3(0, scrollList, 0));
        }
        else
        {
            if (touchFlick != flick.no)
            {
                moveObject = Math.Round(_x);
                distance = Vector3.Distance(new Vector3((float)moveObject, 0, 0), new Vector3(scrollList, 0, 0));
            }
        }
            
        // Arrival clears both button flags so touches and new button presses are accepted again,
        // then finishes like a swipe.
        if (distance == 0.0f)
        {
            hideOtherImages();
            isStartButton = false;
            isButton = false;
            imgMap.SetPositionNum();
            ObjectEnabled(touchImage, true);
            FadeButton();
            scrollContents.transform.localPosition = new Vector2((float)Math.Round(_x), (float)Math.Round(_y));
            touchFlick = flick.no;
        }
        else
        {
            MoveObject((float)moveObject, scrollList, _x, _y);
        }
    }

    /// <summary>
    /// Releases every image in all three rows except the current cell, so only one image stays held
    /// after a scroll. Each row list needs at least 8 entries with a BackImageLoader.
    /// </summary>
    void hideOtherImages() {
        for (int num02 = 0; num02 < 8; num02++)
        {
            if (imgMap.numY != 0 || imgMap.numX != num02)
            {
                imgObjListTop[num02].GetComponent<BackImageLoader>().Release();
            }
        }
        
        for (int num02 = 0; num02 < 8; num02++)
        {
            if (imgMap.numY != 1 || imgMap.numX != num02)
            {
                imgObjListCenter[num02].GetComponent<BackImageLoader>().Release();
            }
        }
        
        for (int num02 = 0; num02 < 8; num02++)
        {
            if (imgMap.numY != 2 || imgMap.numX != num02)
            {
                imgObjListBottom[num02].GetComponent<BackImageLoader>().Release();
            }
        }


    }
    /* イメージマップビーコンの場所を計算する */
    void MapPositionCount()
    {
        // Up and left decrease the cursor and down and right increase it. At an edge (row 0 or 2,
        // column 0 or 7) the outer test fails and the cell stays put, so moves stop at the edges
        // instead of wrapping.
        switch (touchFlick)
        {
            case flick.no:
                break;
            case flick.up:
                if (imgMap.numY != 0)
                {
                    if (imgMap.numY != 0)
                    {
                        imgMap.numY--;
                    }
                    else
                    {
                        imgMap.numY = 2;
                    }
                }
                break;
            case flick.down:
                if (imgMap.numY != 2)
                {
                    if (imgMap.numY != 2)
                    {
                        imgMap.numY++;
                    }
                    else
                    {
                        imgMap.numY = 0;
                    }
                }
                break;
            case flick.right:
                if (imgMap.numX != 7)
                {
                    if (imgMap.numX != 7)
                    {
                        imgMap.numX++;
                    }
                    else
                    {
                        imgMap.numX = 0;
                    }
                }
                break;
            case flick.left:
                if (imgMap.numX != 0)
                {
                    if (imgMap.numX != 0)
                    {
                        imgMap.numX--;
                    }
                    else
                    {
                        imgMap.numX = 7;
                    }
                }
                break;
        }
    }
        
        
    /* イメージマップビーコンの場所を計算する */
    void ReturnMapPositionCount()
    {
        // Undoes a move in the opposite direction, wrapping at the edges: with numY 2, an up flick
        // sets numY to 0.
        switch (touchFlick)
        {
            case flick.no:
                break;
            case flick.up:
                if (imgMap.numY != 2)
                {
                    imgMap.numY++;
                }
                else
                {
                    imgMap.numY = 0;
                }
                break;
            case flick.down:
                if (imgMap.numY != 0)
                {
                    imgMap.numY--;
                }
                else
                {
                    imgMap.numY = 2;
                }
                break;
            case flick.right:
                if (imgMap.numX != 0)
                {
                    imgMap.numX--;
                }
                else
                {
                    imgMap.numX = 7;
                }
                break;
            case flick.left:
                if (imgMap.numX != 7)
                {
                    imgMap.numX++;
                }
                else
                {
                    imgMap.numX = 0;
                }
                break;
        }
    }

    /* タッチイメージのオン/オフ                                          */
    void ObjectEnabled(Image[] obj, bool flg)
    {
        // Turning all touch arrows on also re-hides the ones that would point off the grid,
        // through CheckActiveNoButton.
        int myLength = obj.Length;

        for (int i = 0; i < myLength; i ++)
        {
            obj[i].enabled = flg;
        }

        if (flg)
        {
            CheckActiveNoButton(imgMap.numX, imgMap.numY);
        }
    }

    /* 上下左右ボタンのオン/オフ                                          */
    void FadeButton()
    {
        // The arrow buttons are visible only at cell x 0, y 1. Elsewhere they are hidden, tested
        // by the first button's active state.
        if (imgMap.numX == 0 && imgMap.numY == 1)
        {
            arrorBtn.ActiveTureObj();
        }
        else
        {
            if (arrorBtn.arrorBtnImg[0].gameObject.activeSelf)
            {
                arrorBtn.ActiveFalseObj();
            }
        }
    }

    /* 上下左右ボタン                                                        */
    public void OnClickButtonTopDown()
    {
        DownButton(flick.up);
    }

    public void OnClickButtonTopUp()
    {
        UpButton();
    }

    public void OnClickButtonRightDown()
    {
        DownButton(flick.right);
    }

    public void OnClickButtonRightUp()
    {
        UpButton();
    }

    public void OnClickButtonBottomDown()
    {
        DownButton(flick.down);
    }

    public void OnClickButtonBottomUp()
    {
        UpButton();
    }

    public void OnClickButtonLeftDown()
    {
        DownButton(flick.left);
    }

    public void OnClickButtonLeftUp()
    {
        UpButton();
    }

    void DownButton(flick flickName)
    {
        // Pointer down on an arrow records its direction and stops touch polling. It is ignored
        // while a button-driven scroll is running.
        if (!isStartButton)
        {
            touchFlick = flickName;
            isButton = true;
        }
    }

    void UpButton()
    {
        // Pointer up starts the button-driven scroll that Update runs through OnClickButton,
        // beginning with a cursor move on the first frame.
        if (!isStartButton)
        {
            isStartButton = true;
            isList = true;
        }
    }

    /* 画像の共有化のため中央の赤い枠はオブジェクトをOFFにする               */
    public void CheckActiveNoButton(int mapNumX, int mapNumY)
    {
        // Index 0 is the up arrow, 1 down, 2 right and 3 left. Each is disabled when the cursor
        // sits on the matching edge row or column, and is never re-enabled here.
        if (mapNumY == 0)
        {
            touchImage[0].enabled = false;
        }

        if (mapNumY == 2)
        {
            touchImage[1].enabled = false;
        }

        if (mapNumX == 0)
        {
            touchImage[3].enabled = false;
        }

        if (mapNumX == 7)
        {
            touchImage[2].enabled = false;
        }
    }
}
