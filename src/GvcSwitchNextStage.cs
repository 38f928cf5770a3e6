/*
 * Plays a stage-change cut-in whose two-digit counter rolls from the current stage to
 * NextStageNum. Each digit is a strip of number images moved vertically to y = digit × 108 −
 * 482.6. ShowCutin activates the object, plays the animation and freezes it after 1.3 s.
 * ShowCutout must come later: it resumes the animation and hides the object after 1.5 s.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GvcSwitchNextStage : MonoBehaviour {

	public Animator CutinAnimator;
	public Image ImageShinsou;
	public Image ImageDegree;
	public GameObject NumbersObject01;
	public GameObject NumbersObject02;
	public int NextStageNum;
	
	private const float NUMBER_IMAGE_ORIGIN = -482.6f;	// Canvas 座標系での y 座標の開始位置
	private const float NUMBER_IMAGE_HEIGHT = 108.0f;	// 画像の高さ

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void ShowCutin(bool isCollabo)
	{
		if (ImageShinsou != null && ImageDegree != null)
		{
			if (isCollabo)
			{
				ImageShinsou.enabled = false;
				ImageDegree.enabled = true;
			}
			else
			{
				ImageShinsou.enabled = true;
				ImageDegree.enabled = false;
			}
		}
		
		// The object must be active before StartCoroutine, or the coroutine cannot run.
		this.gameObject.SetActive (true);
		
		// カットインアニメーションを設定
		setCurrentStageNum (NextStageNum-1);	// まずは現在のステージ数を表示
		moveNextStageNum(NextStageNum, (float)1.0);	// 1秒かけて次のステージ数までスライドアニメーション
		StartCoroutine(iShowCutin(1.3f));		// カットインアニメーションを再生	
	}

	private IEnumerator iShowCutin(float secondsUntilPause)
	{
		CutinAnimator.Play ("nextanimation");
		yield return new WaitForSeconds(secondsUntilPause);
		// Speed 0 holds the cut-in on screen until ShowCutout sets the speed back to 1.
		CutinAnimator.speed = 0;
	}

	public void ShowCutout()
	{
		// すぐ消えるアニメーションを開始
		StartCoroutine(iShowCutout(1.5f));
	}

	private IEnumerator iShowCutout(float secondsUntilHide)
	{
		CutinAnimator.speed = 1;
		yield return new WaitForSeconds(secondsUntilHide);
		this.gameObject.SetActive (false);
	}
	
	private void setCurrentStageNum(int num)
	{
		// Only 0–99 fit the two digit strips. Any other value leaves the strips where they are.
		if (num < 0 || num > 99)
		{
			return;
		}
		
		// 桁で分ける
		int num10 = num % 10;
		int num100 = Mathf.FloorToInt(num / 10);
		
		Vector3 vec;
		
		vec = NumbersObject01.transform.localPosition;
		vec.y = (num10) * NUMBER_IMAGE_HEIGHT + NUMBER_IMAGE_ORIGIN;
		NumbersObject01.transform.localPosition = vec;
		
		vec = NumbersObject02.transform.localPosition;
		vec.y = (num100) * NUMBER_IMAGE_HEIGHT + NUMBER_IMAGE_ORIGIN;
		NumbersObject02.transform.localPosition = vec;
	}

	private void moveNextStageNum(int num, float seconds)
	{
		if (num < 0 || num > 99)
		{
			return;
		}
		
		// 桁で分ける
		int num10 = num % 10;
		int num100 = Mathf.FloorToInt(num / 10);
		
		// The y targets are local positions reached by linear tweens, matching the positions that
		// setCurrentStageNum sets directly.
		iTween.MoveTo(NumbersObject01,
			iTween.Hash("y", (num10) * NUMBER_IMAGE_HEIGHT + NUMBER_IMAGE_ORIGIN, 
				"time", seconds, 
				"islocal", true,
				"easetype", iTween.EaseType.linear
		));
		
		iTween.MoveTo(NumbersObject02,
			iTween.Hash("y", (num100) * NUMBER_IMAGE_HEIGHT + NUMBER_IMAGE_ORIGIN, 
				"time", seconds, 
				"islocal", true,
				"easetype", iTween.EaseType.linear
		));
	}
}
