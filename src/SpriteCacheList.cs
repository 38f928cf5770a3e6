/*
 * Holds a global list of named sprite arrays. ClearSpriteList destroys every cached sprite and its
 * texture, sets each array to null, then empties the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteCacheList{

	public static List<SpriteCache> SpriteList = new List<SpriteCache>();

	public static void ClearSpriteList(){
		if (SpriteList == null || SpriteList.Count == 0) return;
		foreach (SpriteCache sc in SpriteList) {
			if (sc.Sprites == null || sc.Sprites.Length == 0) continue;
			for (int j = 0; j < sc.Sprites.Length; j++) {
				var sprite = sc.Sprites[j];
				// The texture is destroyed before its sprite.
				if (sprite.texture != null)
					Object.Destroy (sprite.texture);
				Object.Destroy (sprite);
			}
			sc.Sprites = null;
		}
		SpriteList.Clear ();
	}

	/// <summary>
	/// The two boss sprites sit outside SpriteList, so ClearSpriteList leaves them alone.
	/// </summary>
	static public Sprite BossCache;
	static public Sprite BossRedCache;

}

public class SpriteCache
{
	public Sprite[] Sprites
	{
		get
		{
			return sprites;
		}
		set
		{
			sprites = value;
		}
	}
	Sprite[] sprites;

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}
	string name;
}
