/*
 * Builds the animation frames for one character sprite. Initialize turns the name into a padded
 * "job" sprite name and reuses frames from SpriteCacheList when an entry has that name; otherwise
 * it reads the PNG from persistent storage and slices it. SetSprite cuts one Sprite per
 * SoldierRect, gives the array and this object's SpriteRenderer to FrameOrder, and stores it
 * through PVMain.SetJobCache when caching is allowed. Initialize must run first, because it sets
 * the rect list, cache flag and PVMain reference that SetSprite reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class PVSolderLoad: MonoBehaviour {
	public string SpriteName = string.Empty;
	public float OrderNo;

	JsonHolder connector;
	Boomlagoon.JSON.JSONArray rect;
	List<SoldierRect> solRect;
	PVMain mainClass;
	bool canCache;

	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	public void Initialize (string name,PVJsonHolder cnt,bool _canCache) {
		var jsonc = cnt;
		canCache=_canCache;
		mainClass=GameObject.Find ("GameManager").GetComponent<PVMain>();

		solRect = jsonc.SolRectList;
		rect  = jsonc.SolRectData;

		// Pads the name to three digits: "7" becomes "job007" and "12" becomes "job012", while
		// three or more characters are used as they are.
		if (name.Length == 1) {
			SpriteName="job00"+name;
		} else if (name.Length == 2) {
			SpriteName="job0"+name;
		} else {
			SpriteName="job"+name;
		}

		// A cache hit returns before any file is read, so SetSprite and SetJobCache are skipped
		// for it.
		for (int i = 0; i < SpriteCacheList.SpriteList.Count; i++) {
		    if (SpriteCacheList.SpriteList [i].Name == SpriteName) {
				Debug.Log ("cached");
				GetComponent<FrameOrder> ().Sol = SpriteCacheList.SpriteList [i].Sprites;
				GetComponent<FrameOrder> ().SP_R = GetComponent<SpriteRenderer> ();
				return;
			}
		}

		var path = Aries.FileManager.FileManager.GetPersistentDataPath(StringUtil.CombinePath("unity_files", "job", SpriteName + ".png"));
		var jobTexture = ReadTexture (path, SOL_TEXTURE_SIZE, SOL_TEXTURE_SIZE);

		SetSprite (jobTexture);
	}

	private const int SOL_TEXTURE_SIZE = 1024;

	public void SetSprite(Texture2D texture){

		Sprite sp;
		Sprite[] sprites;

		var len = solRect.Count;
		sprites = new Sprite[len];

		for( var i = 0; i < len; i++){
			int x = solRect[i].RectX;
			int y = solRect[i].RectY;
			float pivotX = solRect[i].PivotX;
			float pivotY = solRect[i].PivotY;
			int desX = solRect [i].Width;
			int desY = solRect [i].Height;

		    // The pivot is taken as a fraction of the rect, and 280 pixels make one world unit.
		    sp = Sprite.Create(texture, new Rect(x,y,desX,desY), new Vector2(pivotX, pivotY),280);
			sprites[i]=sp;
		}
		GetComponent<FrameOrder> ().Sol = sprites;
		GetComponent<FrameOrder> ().SP_R = GetComponent<SpriteRenderer> ();
		if (canCache) {
			mainClass.SetJobCache (sprites, SpriteName);
		}
	}

	private byte[] ReadPngFile(string path) 
	{
		using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			BinaryReader bin = new BinaryReader(fileStream);
			byte[] all = bin.ReadBytes((int)bin.BaseStream.Length);
			bin.Close();

			return all;
		}
	}

	/// <summary>
	/// 指定したパスのテクスチャを読み込みます。
	/// </summary>
	/// <returns>読み込んだテクスチャ</returns>
	/// <param name="path">テクスチャファイルへのパス</param>
	private Texture2D ReadTexture(string path,int width,int height) 
	{
		byte[] bytes = ReadPngFile(path);

		var texture = new Texture2D(width,height);
		// LoadImage replaces the texture's size with the PNG's own, so the 1024 size passed in is
		// only a starting value.
		texture.LoadImage(bytes);

		return texture;
	}

}
