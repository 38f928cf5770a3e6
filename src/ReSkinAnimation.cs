/*
 * Swaps in new artwork for a boss or enemy. getImage reads a main and a red PNG from persistent
 * data, cuts a sprite from each using rect and pivot values in the connector's first EnemyRectData
 * entry, and assigns them to fixed renderers below the given object. Boss sprites go into
 * SpriteCacheList and are reused when both cached names equal the two paths; enemy sprites are
 * built fresh each call. Rect data is parsed before any texture is read, because texture sizes
 * come from it.
 */
using UnityEngine;
using System.ComponentModel.Design;
using Boomlagoon.JSON;
using Aries.FileManager;
using System.IO;
using Gemini;
using System;


//次のスプライトシートに変更するためのアニメ挙動設定
public class ReSkinAnimation : MonoBehaviour
{
	private string spritePath;							//前のスプライトシートのパス
	private string spriteRedPath;						//次のスプライトシートの赤パス
	public string spriteSheetName;						//次のスプライトシート名
	private GameObject enemyObject;					//次のスプライトシート作成オブジェクト

	private SoloJsonHolder connector;                    //専用JsonHolder

	//EnemyRect型。初期化は画像割り当て直前
	private EnemyRect ERect;
	private EnemyRect ERedRect;

	void LateUpdate ()
	{

	}

	//パスを取ってきてenemyObjectを作る
	public void getImage (string path, string redPath, GameObject obj, string type)
	{

		this.connector = GameObject.Find ("JsonDataHolder").GetComponent<SoloJsonHolder> ();

		Texture2D img;
		Texture2D red_img;
		string spriteComPath;
		string spriteRedComPath;

		// type selects the rect block, so boss reads keys boss and boss_red and enemy reads enemy
		// and enemy_red.
		JSONObject rect = this.connector.EnemyRectData [0].Obj.GetObject (type);
		JSONObject red_rect = this.connector.EnemyRectData [0].Obj.GetObject (type + "_red");

		this.spritePath = StringUtil.CorrectDirectorySeparator (path);
		this.spriteRedPath = StringUtil.CorrectDirectorySeparator (redPath);
	
		this.enemyObject = obj;
		Debug.Log (rect);
		this.ERect = this.setRectData (rect);
		this.ERedRect = this.setRectData (red_rect);


		spriteComPath = FileManager.GetPersistentDataPath (StringUtil.CorrectDirectorySeparator (this.spritePath));
		spriteRedComPath = FileManager.GetPersistentDataPath (StringUtil.CorrectDirectorySeparator (this.spriteRedPath));
		// Backslashes are deleted rather than converted; the stripped path is both the file read
		// and the value compared with the cached sprite names.
		string reloadComPath = spriteComPath.Replace ("\\", string.Empty);
		string reloadRedComPath = spriteRedComPath.Replace ("\\", string.Empty);

		//cacheがなければ読み込み
		if (SpriteCacheList.BossCache == null) {
			img = this.ReadTexture (reloadComPath, this.ERect.Width, this.ERect.Height);
			red_img = this.ReadTexture (reloadRedComPath, this.ERedRect.Width, this.ERedRect.Height);

			// Textures are read for any type, but only boss and enemy assign them; another type
			// leaves the renderers unchanged.
			if (type == "boss") {
				
				this.setBossImage (img, red_img);
			} else if (type == "enemy") {
				
				this.setEnemyImage (img, red_img);
			}

		} else {
			//cachenameが同じ時
			if (SpriteCacheList.BossCache.name == reloadComPath && SpriteCacheList.BossRedCache.name == reloadRedComPath) {

				// On a cache hit only boss is handled, so enemy gets no new sprites in this
				// branch.
				if (type == "boss") {

					GameObject boss = this.enemyObject.transform.FindChild ("Boss").transform.FindChild ("BossPosition").gameObject;
					boss.transform.FindChild ("Boss").GetComponent<SpriteRenderer> ().sprite = SpriteCacheList.BossCache;
					boss.transform.FindChild ("Boss_blur").transform.FindChild ("Boss").GetComponent<SpriteRenderer> ().sprite = SpriteCacheList.BossCache;

					boss.transform.FindChild ("BossRed_bottom").transform.FindChild ("BossRed").GetComponent<SpriteRenderer> ()
																						.sprite = SpriteCacheList.BossRedCache;
					boss.transform.FindChild ("BossRed_center").transform.FindChild ("BossRed").GetComponent<SpriteRenderer> ()
																						.sprite = SpriteCacheList.BossRedCache;

					// Plays appear once the four renderers hold the cached sprites, matching what
					// setBossImage does.
					this.gameObject.GetComponent<Animator> ().Play ("appear");
				}

				//cacheと異なる時
			} else {
				img = this.ReadTexture (reloadComPath, this.ERect.Width, this.ERect.Height);
				red_img = this.ReadTexture (reloadRedComPath, this.ERedRect.Width, this.ERedRect.Height);

				if (type == "boss") {

					this.setBossImage (img, red_img);

				} else if (type == "enemy") {

					this.setEnemyImage (img, red_img);
				
				}

			}

		}

	}

	//画像+RectをセットしBossPosを有効にする。
	private void setBossImage (Texture2D img, Texture2D red_img)
	{
		// Sprites use 512 pixels per unit, so a 1024 pixel wide rect spans 2 world units; one
		// sprite feeds Boss and Boss_blur, and the red sprite feeds both BossRed renderers.
		Debug.Log ((img).name);
		//spriteを作成。
		Sprite sprite = Sprite.Create (
			img,
			new Rect (this.ERect.RectX, this.ERect.RectY, this.ERect.Width, this.ERect.Height),
			new Vector2 (this.ERect.PivotX, this.ERect.PivotY), 512);

		//enemyobjにspriteをセット
		GameObject boss = this.enemyObject.transform.FindChild ("Boss").transform.FindChild ("BossPosition").gameObject;
		boss.transform.FindChild ("Boss").GetComponent<SpriteRenderer> ().sprite = sprite;
		boss.transform.FindChild ("Boss_blur").transform.FindChild ("Boss").GetComponent<SpriteRenderer> ().sprite = sprite;

		//赤バー画像
		//spriteを作成。

		Sprite red_sprite = Sprite.Create (
			red_img,
			new Rect (this.ERedRect.RectX, this.ERedRect.RectY, this.ERedRect.Width, this.ERedRect.Height),
			new Vector2 (this.ERedRect.PivotX, this.ERedRect.PivotY), 512);
		
		//enemyobjにspriteをセット
		boss.transform.FindChild ("BossRed_bottom").transform.FindChild ("BossRed").GetComponent<SpriteRenderer> ().sprite = red_sprite;
		boss.transform.FindChild ("BossRed_center").transform.FindChild ("BossRed").GetComponent<SpriteRenderer> ().sprite = red_sprite;

		//ポジション調整をして不可視を解除
		this.gameObject.GetComponent<Animator> ().Play ("appear");

		//次にenterされたときのためにcacheしておく
		SpriteCacheList.BossCache = sprite;
		SpriteCacheList.BossRedCache = red_sprite;
	}

	//画像+RectをセットしEnemyPosを有効にする。
	private void setEnemyImage (Texture2D img, Texture2D red_img)
	{
		// enemyobjにspriteをセット
		// spriteを作成。
		Sprite sprite = Sprite.Create (
			img, 
			new Rect (this.ERect.RectX, this.ERect.RectY, this.ERect.Width, this.ERect.Height),
			new Vector2 (this.ERect.PivotX, this.ERect.PivotY), 512);

		Sprite red_sprite = Sprite.Create (
			red_img, 
			new Rect (this.ERedRect.RectX, this.ERedRect.RectY, this.ERedRect.Width, this.ERedRect.Height),
			new Vector2 (this.ERedRect.PivotX, this.ERedRect.PivotY), 512);

		//enemyobjにspriteをセット
		GameObject enemy = this.enemyObject.transform.FindChild ("Enemy").transform.FindChild ("EnemyPosition").gameObject;
		// Enemies have a single red renderer, under EnemyRed_center.
		enemy.transform.FindChild ("Enemy").GetComponent<SpriteRenderer> ().sprite = sprite;
		enemy.transform.FindChild ("EnemyRed_center").transform.FindChild ("EnemyRed").GetComponent<SpriteRenderer> ().sprite = red_sprite;
	}


	//RcetDataを初期化
	private EnemyRect setRectData (JSONObject rect)
	{
		EnemyRect result = new EnemyRect ();

		// Expects rect and pivot objects with x and y plus top-level width and height; integer
		// fields truncate, so 12.8 becomes 12, and pivot stays a fraction of the rect as
		// Sprite.Create expects, so 0.5 and 0 mean bottom centre.
		result.RectX = (int)rect.GetObject ("rect").GetNumber ("x");
		result.RectY = (int)rect.GetObject ("rect").GetNumber ("y");

		result.PivotX = (float)rect.GetObject ("pivot").GetNumber ("x");
		result.PivotY = (float)rect.GetObject ("pivot").GetNumber ("y");

		result.Width = (int)rect.GetNumber ("width");
		result.Height = (int)rect.GetNumber ("height");

		return result;
	}

	private byte[] ReadPngFile (string path)
	{
		// Reads the whole file into memory; FileMode.Open throws if the file is absent, which
		// stops getImage before any sprite is assigned.
		using (FileStream fileStream = new FileStream (path, FileMode.Open, FileAccess.Read)) {
			BinaryReader binaryReader = new BinaryReader (fileStream);
			byte[] target_img_data = binaryReader.ReadBytes ((int)binaryReader.BaseStream.Length);
			binaryReader.Close ();
			return target_img_data;
		}
	}


	private Texture2D ReadTexture (string path, int width, int height)
	{
		byte[] readBinary = this.ReadPngFile (path);
		// These sizes are only a starting point, since LoadImage resizes the texture to the PNG's
		// own dimensions; the path becomes the texture name.
		Texture2D texture = new Texture2D (width, height);
		
		texture.LoadImage (readBinary);
		texture.name = path;
		return texture;
	}
}


/// <summary>
/// Holds one sprite's cut rectangle, pivot and size as read by setRectData; every value starts at
/// zero.
/// </summary>
public class EnemyRect
{
	private int rect_x = 0 ;
	private int rect_y = 0 ;
	private float pivot_x = 0;
	private float pivot_y = 0;

	private int width = 0;
	private int height = 0;


	public int RectX {
		get {
			return this.rect_x;
		}
		set {
			this.rect_x = value;
		}
	}


	public int RectY {
		get {
			return this.rect_y;
		}
		set {
			this.rect_y = value;
		}
	}


	public float PivotX {
		get {
			return this.pivot_x;
		}
		set {
			this.pivot_x = value;
		}
	}


	public float PivotY {
		get {
			return this.pivot_y;
		}
		set {
			this.pivot_y = value;
		}
	}


	public int Width {
		get {
			return this.width;
		}
		set {
			this.width = value;
		}
	}


	public int Height {
		get {
			return this.height;
		}
		set {
			this.height = value;
		}
	}

}
