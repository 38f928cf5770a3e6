/*
 * Loads a unit's sprite-sheet frames by job name and gives them to the FrameOrder and
 * SpriteRenderer on the same object. A job name is zero-padded to a "jobNNN" sprite name. If
 * SpriteCacheList already holds that name, its sprites are reused; otherwise the PNG is read from
 * persistent data, cut into frames by the SoldierRect list and, when caching is allowed, passed to
 * Main.SetJobCache. Initialize must run before SolderChange because it sets solRect and mainClass,
 * which SetSprite uses.
 */
using UnityEngine;
using System.IO;
using Aries.SceneManager;
using Aries.FileManager;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class SolderLoad : MonoBehaviour 
{
	public float OrderNo;
	public string SpriteName = string.Empty;
	private JsonHolder connector;
	private JSONArray rect;
	private List<SoldierRect> solRect;
	private Main mainClass;
	private bool canCache;

	void Start () 
	{
	}

	void Update () {
	}

	public void Initialize(string name, JsonHolder cnt, bool _canCache)
	{
		JsonHolder connector = cnt;

		canCache = _canCache;
		mainClass = GameObject.Find ("GameManager").GetComponent<Main> ();

		solRect = connector.SolRectList;
		rect = connector.SolRectData;

		// Pads to three digits: "7" gives "job007" and "12" gives "job012", while "123" and longer
		// names get no padding.
		if (name.Length == 1)
			SpriteName = "job00" + name;
		else if (name.Length == 2)
			SpriteName = "job0" + name;
		else 
			SpriteName = "job" + name;

		// A name match skips the file read and SetSprite, so sprites taken from the cache are
		// never cached a second time.
		for (int i=0; i<SpriteCacheList.SpriteList.Count; i++) {
			if(SpriteCacheList.SpriteList [i].Name == SpriteName)
			{
				Debug.Log ("cached");
				GetComponent<FrameOrder> ().Sol = SpriteCacheList.SpriteList [i].Sprites;
				GetComponent<FrameOrder> ().SP_R = GetComponent<SpriteRenderer> ();
				return;
			}
		}

		string path = FileManager.GetPersistentDataPath (StringUtil.CombinePath ("unity_files", "job", (SpriteName + ".png")));
		var tex = ReadTexture (path, 1024, 1024);
		SetSprite (tex);
	}

	public void SolderChange(string job)
	{
		// Sprites loaded after a change are not cached, and canCache stays false for any later
		// Initialize-free loads as well.
		canCache = false;

		if (job.Length == 1)
			SpriteName = "job00" + job;
		else if (job.Length == 2)
			SpriteName = "job0" + job;
		else 
			SpriteName = "job" + job;

		for (int i=0; i<SpriteCacheList.SpriteList.Count; i++) {			
			if(SpriteCacheList.SpriteList [i].Name == SpriteName)
			{
				Debug.Log ("cached");
				GetComponent<FrameOrder> ().Sol = SpriteCacheList.SpriteList [i].Sprites;
				GetComponent<FrameOrder> ().SP_R = GetComponent<SpriteRenderer> ();
				return;
			}
		}

		string path = FileManager.GetPersistentDataPath (StringUtil.CombinePath ("unity_files", "job", (SpriteName + ".png")));
		var tex = ReadTexture (path, 1024, 1024);
		SetSprite (tex);
	}

	public void SetSprite(Texture2D texture)
	{		
		Sprite[] Sol;
		Sprite sp;
		// Builds one sprite per SoldierRect in list order, so frame i of FrameOrder.Sol comes from
		// solRect[i], with 280 texture pixels per world unit.
		int arraySize = solRect.Count;
		Sol = new Sprite[arraySize];

		for (int i=0; i<arraySize; i++) {
			int rectX = solRect [i].RectX;
			int rectY = solRect [i].RectY; 
			int Width = solRect [i].Width;
			int Height = solRect [i].Height;
			float PointX = solRect [i].PivotX;
			float PointY = solRect [i].PivotY;
			sp = Sprite.Create (texture, new Rect (rectX, rectY, Width, Height), new Vector2 (PointX, PointY), 280f);
			Sol [i] = sp;

		}

		GetComponent<FrameOrder> ().Sol = Sol;
		GetComponent<FrameOrder> ().SP_R = GetComponent<SpriteRenderer> ();

		if (canCache)
			mainClass.SetJobCache (Sol, SpriteName);
	}

	private byte[] ReadPngFile(string path)
	{
		// Reads the whole file in one call, and a missing file throws here.
		using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
		{
			BinaryReader binaryReader = new BinaryReader(fileStream);
			byte[] bytes = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
			binaryReader.Close();
			return bytes;
		}
	}

	private Texture2D ReadTexture(string path, int width, int height)
	{
		byte[] readBinary = ReadPngFile (path);
		// LoadImage resizes the texture to the PNG's own dimensions, so 1024 is only the starting
		// size.
		Texture2D texture = new Texture2D(width, height);
		texture.LoadImage(readBinary);
		return texture;
	}

	public void DeleteTexture()
	{
		if (string.IsNullOrEmpty (SpriteName))
			return;

		// Textures whose sprite name is in the cache are kept, because Initialize hands those same
		// sprites to other objects. The true argument lets DestroyImmediate remove an asset
		// texture too.
		if (!IsSpriteCached () && GetComponent<SpriteRenderer> ().sprite != null
			&& GetComponent<SpriteRenderer> ().sprite.texture != null) 
		{
			DestroyImmediate (GetComponent<SpriteRenderer>().sprite.texture, true);
			this.GetComponent<FrameOrder>().Sol = null;
			this.GetComponent<SpriteRenderer>().sprite = null;
		}
	}

	private bool IsSpriteCached()
	{
		for (int i=0; i<SpriteCacheList.SpriteList.Count; i++) {
			if(SpriteCacheList.SpriteList [i].Name == SpriteName)
				return true;
		}
		return false;
	}
}
