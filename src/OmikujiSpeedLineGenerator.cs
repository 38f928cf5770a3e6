/*
 * Every 0.1 seconds while Omicolle's background is speedy and it is not waiting, spawns 1 to 4
 * randomly sized speed lines, and shows the background speed-line particles only at speed level 3
 * or above.
 */
using UnityEngine;

public class OmikujiSpeedLineGenerator : MonoBehaviour
{
	public OmikujiCollect Omicolle;

	public GameObject effSpeedLine;
	public ParticleSystem effBgSpeedLine;
	public ParticleSystem effFieldDust;
	void Start()
	{
	}
	float generateTime = 0.1f; // 0.1sec
	float passTime;
	void Update()
	{
		MainWork();
	}

	void MainWork() // This is main work method
	{
		if (Omicolle.isBgSpeedy && Omicolle.waiting == false)
		{
			passTime += Time.deltaTime;
			if (passTime >= generateTime)
			{
				// Resetting to zero drops any overshoot, so bursts come slightly more than 0.1 s
				// apart.
				passTime = 0;
				// The integer overload excludes the maximum, giving 1 to 4 lines.
				int num = Random.Range (1, 5);
				for (int i = 0; i < num; i++)
				{
					// The integer range gives -8 to 7, so y runs from -0.4 to 0.35 in steps of
					// 0.05.
					Vector3 pos = new Vector3 (Random.Range (0.0f, 1.0f), Random.Range (-8, 8) * 0.1f * 0.5f , -0.1f);
					GameObject lin = Instantiate(effSpeedLine, pos, Quaternion.identity) as GameObject;
					lin.transform.parent = transform;
					lin.SetActive(true);
					lin.transform.localScale = new Vector3 (0.14f * Random.Range(0.8f, 1.8f), 0.04f * Random.Range(0.2f, 1.2f), 1);
					// Instantiate used pos as a world position, so it is set again as local after
					// parenting.
					lin.transform.localPosition = pos;
				}
			}
		}
		// Waiting hides the particles whatever the speed level.
		if (Omicolle.waiting)
		{
			if(effBgSpeedLine.gameObject.activeSelf)
			{
				effBgSpeedLine.gameObject.SetActive(false);
			}
		}
		else
			if (Omicolle.speedLv >= 3)
			{
				if(!effBgSpeedLine.gameObject.activeSelf)
				{
					effBgSpeedLine.gameObject.SetActive(true);
				}
			}
			else
			{
				if(effBgSpeedLine.gameObject.activeSelf)
				{
					effBgSpeedLine.gameObject.SetActive(false);
				}
			}
	}
}
