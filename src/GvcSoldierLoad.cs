/*
 * Loads a job's sprite frames for a soldier and hands them, with the SpriteRenderer, to the
 * FrameOrder component. The job name is zero-padded into a sprite name, which is first looked up
 * in SpriteCacheList. On a hit, the cached sprites are reused and no file is read. On a miss, a
 * PNG is read from persistent data, sliced into sprites by the SoldierRect list taken from the
 * holder in Initialize, and optionally stored through GvcMain. SetSprite and SolderChange rely on
 * Initialize having run first, since it sets solRect and mainClass.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class GvcSoldierLoad : MonoBehaviour {

	public string SpriteName = string.Empty;
	public float OrderNo;

	private JsonHolder connector;
	private JSONArray rect;
	private List<SoldierRect> solRect;
	private GvcMain mainClass;
	private bool canCache;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Stores the caching flag, the GameManager's GvcMain and the rect list, then loads sprites. A
	/// missing PNG makes FileStream throw, so SetSprite is never reached.
	/// </summary>
	public void Initialize(string name ,GvcJsonHolder cnt, bool _canCache){

		canCache = _canCache;
        
		mainClass = GameObject.Find("GameManager").GetComponent<GvcMain>();
		GvcJsonHolder tmp = cnt;
		solRect = tmp.SolRectList;
		rect = tmp.SolRectData;
		
		// Pads to three digits: "7" becomes "job007", "42" becomes "job042", and "123" stays
		// "job123". Longer or empty names fall to the else branch unpadded.
		if(name.Length == 1){
			SpriteName = "job00" + name;
        }
        else if(name.Length == 2){
			SpriteName = "job0" + name;
        }
        else{
			SpriteName = "job" + name;
        }

        // The first cache entry with a matching name wins. Returning here skips the file read and
        // SetSprite, so nothing is re-cached.
        for (int i=0; i<SpriteCacheList.SpriteList.Count; ++i) {
            if (SpriteCacheList.SpriteList [i].Name == SpriteName) {
                Debug.Log("cached");
				GetComponent<FrameOrder>().Sol = SpriteCacheList.SpriteList [i].Sprites;
				GetComponent<FrameOrder>().SP_R = this.GetComponent<SpriteRenderer>();
                return;
            }
        }
        
		string path = Aries.FileManager.FileManager.GetPersistentDataPath(StringUtil.CombinePath("unity_files", "job", SpriteName + ".png"));
		// LoadImage resizes the texture to the PNG's own dimensions, so the 1024x1024 size is only
		// a starting size.
		Texture2D texture = ReadTexture (path, 1024,  1024);

		SetSprite (texture);
	}

    /// <summary>
    /// Reloads sprites for another job using the rects from Initialize. Because canCache is forced
    /// false, sprites loaded here are never added to the cache.
    /// </summary>
    public void SolderChange(string job)
    {
        canCache = false;

        if (job.Length == 1)
        {
			SpriteName = "job00" + job;
        }
        else if (job.Length == 2)
        {
			SpriteName = "job0" + job;
        }
        else
        {
			SpriteName = "job" + job;
        }

        for (int i = 0; i < SpriteCacheList.SpriteList.Count; ++i)
        {
            if (SpriteCacheList.SpriteList[i].Name == SpriteName)
            {
                Debug.Log("cached");
                GetComponent<FrameOrder>().Sol = SpriteCacheList.SpriteList[i].Sprites;
                GetComponent<FrameOrder>().SP_R = this.GetComponent<SpriteRenderer>();
                return;
            }
        }

        string path = Aries.FileManager.FileManager.GetPersistentDataPath(StringUtil.CombinePath("unity_files", "job", SpriteName + ".png"));
        Texture2D texture = ReadTexture(path, 1024, 1024);

        SetSprite(texture);
    }

	/// <summary>
	/// Cuts one sprite per SoldierRect from the texture, keeping list order, at 280 pixels per
	/// unit. The pivot values are passed as Sprite.Create's normalized pivot.
	/// </summary>
	public void SetSprite(Texture2D texture){
		
		int count = solRect.Count;
		Sprite tex;
		Sprite[] texs = new Sprite[count];
		
		for(int i = 0; i < count; i++){
        	int x = solRect[i].RectX;
			int y = solRect[i].RectY;
			float spX = solRect [i].PivotX;
			float spY = solRect [i].PivotY;
			int width = solRect [i].Width;
			int height = solRect [i].Height;
    
			
        	tex = Sprite.Create(texture,
                new Rect(x, y, width, height),
				new Vector2 (spX,spY),
				280);

			texs[i] = tex;
    	}
		
		GetComponent<FrameOrder>().Sol = texs;
		GetComponent<FrameOrder>().SP_R = this.GetComponent<SpriteRenderer>();

        // Sprites go to the cache only when caching was allowed, so later loads of the same name
        // can skip the file read.
        if (canCache)
        {
            mainClass.SetJobCache(texs, SpriteName);
        }
		
	}

	private byte[] ReadPngFile(string path) {
    	using (System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read)){
			System.IO.BinaryReader bin = new System.IO.BinaryReader(fileStream);
        	byte[] values = bin.ReadBytes((int) bin.BaseStream.Length);
        	bin.Close();
        	return values;
    	}
	}

	private Texture2D ReadTexture(string path, int width, int height) {
    	byte[] readBinary = ReadPngFile(path);
	
    	Texture2D texture = new Texture2D(width, height);
    	texture.LoadImage(readBinary);

   		return texture;
	}

	/// <summary>
	/// The texture is destroyed only when no cache entry has this name, because a cache entry may
	/// still point at sprites built on it. The frames and the current sprite are cleared either
	/// way.
	/// </summary>
	public void DeleteTexture(){
		if(IsSpriteCached() == false)
		{
			if (GetComponent<SpriteRenderer>().sprite != null && GetComponent<SpriteRenderer>().sprite.texture != null) 
			{
				DestroyImmediate (GetComponent<SpriteRenderer> ().sprite.texture, true);
			}
		}
		GetComponent<FrameOrder>().Sol = null;
		GetComponent<SpriteRenderer>().sprite = null;
	}

    private bool IsSpriteCached()
    {
        for (int i = 0; i < SpriteCacheList.SpriteList.Count; ++i)
        {
            if (SpriteCacheList.SpriteList[i].Name == SpriteName)
            {
                return true;
            }
        }
        return false;
    }
}
