/*
 * Builds a soldier's animation frames. Initialize pads the name into a sprite name of "job" plus
 * three digits. If SpriteCacheList already holds that name, it reuses those sprites. Otherwise it
 * reads the matching PNG from persistent data and SetSprite slices it into one sprite per
 * rectangle from the SoloJsonHolder. Both paths give the frames and this object's SpriteRenderer
 * to the FrameOrder component on the same GameObject.
 */
using Aries.FileManager;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SoloSolderLoad : MonoBehaviour {

    public string SpriteName = string.Empty;
    public float OrderNo;

    private JsonHolder connector;

    private Boomlagoon.JSON.JSONArray rect;
    private List<SoldierRect> solRect;
    private SoloMain mainClass;

    private bool canCache;

    // Use this for initialization
    void Start ()
    {       
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    public void Initialize(string name, SoloJsonHolder cnt, bool _canCache)
    {
        SoloJsonHolder con = (SoloJsonHolder)cnt;
        canCache = _canCache;
        mainClass = GameObject.Find("GameManager").GetComponent<SoloMain>();
        solRect = con.SolRectList;
        rect = con.SolRectData;

        // Zero-pads to three digits: "7" becomes "job007", "12" becomes "job012", "123" stays
        // "job123", and longer names are appended unpadded.
        if (name.Length == 1)
        {
            SpriteName = "job00" + name;
        }
        else if (name.Length == 2)
        {
            SpriteName = "job0" + name;
        }
        else
        {
            SpriteName = "job" + name;
        }


        //キャッシュ処理
        for (int i = 0; i < SpriteCacheList.SpriteList.Count; i++)
        {
            if (SpriteCacheList.SpriteList[i].Name == SpriteName)
            {
                Debug.Log("cached");
                GetComponent<FrameOrder>().Sol = SpriteCacheList.SpriteList[i].Sprites;
                GetComponent<FrameOrder>().SP_R = GetComponent<SpriteRenderer>();
                return;
            }
        }

        string texturePath = FileManager.GetPersistentDataPath(StringUtil.CombinePath("unity_files", "job", SpriteName + ".png"));
        // Unity's LoadImage resizes the texture to the PNG's own size, so 1024 x 1024 is only the
        // starting allocation.
        Texture2D loadImage = ReadTexture(texturePath, 1024, 1024);
        SetSprite(loadImage);
    }

    public void SetSprite(Texture2D texture)
    {
        // One sprite is made per rectangle entry, in list order, so frame i always comes from
        // solRect[i]; an empty list gives zero frames.
        int loopNum = solRect.Count;
        Sprite newSprite;
        int rectX; int rectY;
        float pivotX; float pivotY;
        int width; int height;
        Sprite[] newSprites = new Sprite[loopNum];

        for (int i = 0; i < loopNum; i++)
        {
            rectX = solRect[i].RectX;
            rectY = solRect[i].RectY;
            pivotX = solRect[i].PivotX;
            pivotY = solRect[i].PivotY;
            width = solRect[i].Width;
            height = solRect[i].Height;

            // Rect coordinates are texture pixels measured from the bottom-left, the pivot is
            // normalized within the rect, and 280 pixels make one world unit.
            newSprite = Sprite.Create(texture, new Rect(rectX, rectY, width, height), new Vector2(pivotX, pivotY), 280);
            newSprites[i] = newSprite;
        }

        GetComponent<FrameOrder>().Sol = newSprites;
        GetComponent<FrameOrder>().SP_R = GetComponent<SpriteRenderer>();
    }

    /// <summary>pngファイルの読み込み</summary>
    private byte[] ReadPngFile(string path)
    {
        byte[] readBinary;

        // FileMode.Open throws if the PNG does not exist, and that exception passes up through
        // ReadTexture and Initialize.
        using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
        {
            BinaryReader bin = new BinaryReader(fileStream);
            readBinary = bin.ReadBytes((int)bin.BaseStream.Length);
            bin.Close();
        }

        return readBinary;
    }

    /// <summary>テクスチャの読み込み</summary>
    private Texture2D ReadTexture(string path, int width, int height)
    {
        byte[] readBinary = ReadPngFile(path);

        Texture2D texture = new Texture2D(width, height);
        texture.LoadImage(readBinary);

        return texture;
    }
}
