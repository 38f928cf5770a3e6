/*
 * Loads an enemy picture from persistent storage and shows it as a sprite on the Image of the
 * "Minion/zako" child. Initialize turns the given name into a folder name, builds the file path,
 * and gets a texture from ReadTexture. ReadTexture gets its bytes from ReadPngFile, and Initialize
 * then wraps the texture in a sprite.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace SingleCampaign
{
	public class EnemyImageLoader : MonoBehaviour
	{
		public GameObject Enemy;
		public GameObject EnemyRed;

		private void Start()
		{
		}

		private void Update()
		{

		}

		public void Initialize(string name)
		{
			// Initialize must run before Enemy is used, because it replaces whatever Enemy held
			// with the found child.
			Enemy = transform.FindChild("Minion").transform.FindChild("zako").transform.gameObject;

			string zero_name;
			// Names are padded to four characters: "7" becomes "0007" and "42" becomes "0042".
			// Names of any other length, including four or more characters, are used unchanged.
			if (name.Length == 1)
			{
				zero_name = "000" + name;
			}
			else if (name.Length == 2)
			{
				zero_name = "00" + name;
			}
			else if (name.Length == 3)
			{
				zero_name = "0" + name;
			}
			else
			{
				zero_name = name;
			}

			var file = Aries.FileManager.FileManager.GetPersistentDataPath(StringUtil.CombinePath("unity_files", "solo", "enemy", "ene" + zero_name, "enemy.png"));
			var file_red = Aries.FileManager.FileManager.GetPersistentDataPath(StringUtil.CombinePath("unity_files", "solo", "enemy", "ene" + zero_name, "enemy_red.png"));
			Texture2D texture_normal = ReadTexture(file, 256, 256);
			// The sprite covers a fixed 256x256 rect with a centred pivot at 512 pixels per unit.
			// The sprite is named after the file path so it records its source.
			Sprite sprite_normal = Sprite.Create(texture_normal, new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f), 512);
			sprite_normal.name = file;
			Enemy.GetComponent<Image>().sprite = sprite_normal;
		}

		byte[] ReadPngFile(string path)
		{
			using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				BinaryReader bin = new BinaryReader(fileStream);
				// The whole file is read in one call, sized from the stream length.
				byte[] keicak = bin.ReadBytes((int)bin.BaseStream.Length);
				bin.Close();

				return keicak;
			}
		}
		Texture2D ReadTexture(string path, int width, int height)
		{
			var keicak = ReadPngFile(path);

			// LoadImage decodes the PNG bytes into this texture, and Unity resizes the texture to
			// the image's own dimensions.
			Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB4444, false);
			tex.LoadImage(keicak);

			return tex;
		}
	}
}
