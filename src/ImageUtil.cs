using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Sprites from a Resources atlas and textures from local image files.
/// </summary>
public static class ImageUtil
{
	public static Sprite GetSprite(string resourcesPath, string spriteName)
	{
		var sprites = Resources.LoadAll<Sprite>(resourcesPath);
		return Array.Find(sprites, (sprite) => sprite.name.Equals(spriteName));
	}

	public static Texture2D ReadTexture(string path, int width, int height)
	{
		byte[] readBinary = File.ReadAllBytes(path);

		Texture2D texture = new Texture2D(width, height);
		texture.LoadImage(readBinary);

		return texture;
	}
}
