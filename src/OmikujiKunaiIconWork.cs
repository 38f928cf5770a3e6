/*
 * Slides an icon along seven fixed x positions while a run is in progress. Within stretch n it
 * moves from iconPos[n] toward iconPos[n+1] as the current marker's x falls toward 0, scaled by
 * goalPosX. Nothing moves until SetGoalPosX is first called.
 */
using UnityEngine;

public class OmikujiKunaiIconWork : MonoBehaviour {

	public OmikujiCollect Omicolle;
	private float goalPosX;
	private bool isWork = false;
	private float[] iconPos = new float[]{ -234, -156, -76, 4, 84, 163, 289};

	void Start () {
	}
	
	void Update () {
		MainWork ();
	}

	void MainWork()
	{
		//みくじ進行するたび計算
		if (isWork) {
			int nowPos = Omicolle.ResNowCurPosition ();
			if (nowPos < 6) {
				float startPos = iconPos [nowPos];
				float endPos = iconPos [nowPos + 1];
				float len = Mathf.Abs (startPos - endPos);
				float xx;
				float newPos;
				xx = Omicolle.GetPointObjs [nowPos].transform.position.x;
				// Example: at n 0 the span is 78; a marker halfway to its goal gives -156 − 39 =
				// −195.
				newPos = endPos - ((len * xx) / goalPosX);
				transform.localPosition = new Vector3 (newPos, transform.localPosition.y, transform.localPosition.z);
			}
		}
	}

	public void SetGoalPosX(float setX)
	{
		goalPosX = setX;
		isWork = true;
	}
}
