using UnityEngine;

/// <summary>
/// What the omikuji panel asks of the battle scene's JSON holder: the draw, the count, the result image and the draw's error.
/// </summary>
public interface IOmikujiHolder
{
	void Omikujireceiver();
	void OmikujicountReceiver();
	void OmikujiImgReceiver(string id, GameObject target);
	void OmikujiErrorReceiver(string error);
}
