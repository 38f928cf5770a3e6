/*
 * Loads a soldier's sprite sheet by padded job name, cuts it into one sprite per SoldierRect and
 * gives the sprites to the FrameOrder on the same object. Initialize must run before SetSprite,
 * because it sets the view manager, cache flag and rect list that SetSprite reads. On a cache miss
 * the PNG is read from the persistent data path; a sprite set is added to the cache only when
 * caching is enabled.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace SingleCampaign
{
	public class PlayerLoad : MonoBehaviour {

		public float	OrderNo;
		public Sprite 	IconImg;

		public string 	SpriteName = string.Empty;
		List<SoldierRect>	solRect;

		ViewManager		viewManager;
		bool	canCache;

		// Use this for initialization
		void Start ()
		{
		
		}
		
		// Update is called once per frame
		void Update ()
		{
		
		}

		/// <summary>
		/// Looks up the view manager, the cache flag and the rects first, so that SetSprite can use
		/// them; cached sprites are reused instead of reading the file again.
		/// </summary>
		public void Initialize(string name,bool _canCache,List<SoldierRect> rect)
		{
			// viewManager
			viewManager = GameObject.Find("GameManager").GetComponent<ViewManager>();
			canCache = _canCache;

			// for data list
			solRect = rect;

			// create name
			if(name.Length == 1)
			{
				SpriteName = "job00" + name;
			}
			else if(name.Length == 2)
			{
				SpriteName = "job0" + name;
			}
			else
			{
				SpriteName = "job" + name;
			}

			// check cache list
			for(int i = 0; i < viewManager.SoldierImgList.Count; i++)
			{
				if(viewManager.SoldierImgList[i].Name == SpriteName)
				{
					Debug.Log ("cached");
					GetComponent<FrameOrder>().Sol = viewManager.SoldierImgList[i].Sprites;
					GetComponent<FrameOrder>().SP_R= GetComponent<SpriteRenderer>();
					// Index 1 is taken as the icon, so the rect list must hold at least two
					// entries.
					IconImg = viewManager.SoldierImgList[i].Sprites[1];
					return;
				}
			}

			// for <persistent data path>/unity_files/job/job020.png
			string file = Aries.FileManager.FileManager.GetPersistentDataPath(StringUtil.CombinePath("unity_files","job", SpriteName + ".png"));
			
			// convert to texture
			Texture2D texture = ReadTexture(file,1024,1024);
			
			// apply
			SetSprite(texture);
		}

		public void SetSprite(Texture2D texture)
		{
			// Sprite array
			Sprite 		sprite;
			Sprite[] 	sprArray;

			// rect数分作成
			int arrayLen 	= solRect.Count;
			sprArray 		= new Sprite[arrayLen];

			// rect
			for(int i = 0; i < arrayLen; i++)
			{
				// ソルジャーのrectを登録する
				int x 			= solRect[i].RectX;
				int y 			= solRect[i].RectY;
				float px 		= solRect[i].PivotX;
				float py 		= solRect[i].PivotY;
				int width		= solRect[i].Width;
				int height		= solRect[i].Height;

				// スプライト化
				sprite 			= Sprite.Create(texture , new Rect(x ,y , width , height),new Vector2(px , py),280);
				// スプライトをセット
				sprArray[i] = sprite;
			}

			// frameorder
			GetComponent<FrameOrder>().Sol = sprArray;
			GetComponent<FrameOrder>().SP_R = GetComponent<SpriteRenderer>();
			IconImg = sprArray[1];

			// Caching happens only after slicing, so later objects with the same name get these
			// sprites.
			if(canCache)
			{
				// Cache
				SpriteCache cache = new SpriteCache();
				cache.Name = SpriteName;
				cache.Sprites = sprArray;

				// List
				viewManager.SoldierImgList.Add(cache);
			}
		}

		byte[] ReadPngFile(string path)
	    {
	        byte[] readBinary;

	        using(FileStream fileStream = new FileStream(path,FileMode.Open,FileAccess.Read))
	        {
	        	BinaryReader bin = new BinaryReader(fileStream);
		        readBinary = bin.ReadBytes ((int) bin.BaseStream.Length);
		        bin.Close ();

		        return readBinary;
	        }
	    }

	    Texture2D ReadTexture(string path, int width, int height){
        	byte[] readBinary = ReadPngFile(path);
        	// LoadImage resizes the texture to the PNG's own size, so 1024×1024 is only the
        	// starting size.
        	Texture2D SpriteTexture = new Texture2D(width, height, TextureFormat.ARGB4444, false);
        	SpriteTexture.LoadImage(readBinary);
			SpriteTexture.Compress(false);
        	SpriteTexture.Apply(false,false);

        	return SpriteTexture;
        }

        /// <summary>
        /// Clears only the references; the texture and any cache entry stay as they are.
        /// </summary>
        public void DeleteTexture()
        {
        	GetComponent<FrameOrder>().Sol = null;
        	GetComponent<SpriteRenderer>().sprite = null;
        }
	}
}
