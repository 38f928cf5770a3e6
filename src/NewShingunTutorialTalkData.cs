/*
 * One tutorial step: its kind and its duration in seconds.
 */
using UnityEngine;

public class NewShingunTutorialTalkData : MonoBehaviour
{
	public	NewShingunTutorialTalkCtr.AnimeType	type;//アニメーション動作のタイプ
	public	float								animePlayTime;//アニメーションの再生時間
}
