using UnityEngine;

/// <summary>
/// What the omikuji panel asks of the battle scene's JSON holder: the draw, the count and the result image.
/// </summary>
public interface IOmikujiHolder
{
	void Omikujireceiver();
	void OmikujicountReceiver();
	void OmikujiImgReceiver(string id, GameObject target);
}
