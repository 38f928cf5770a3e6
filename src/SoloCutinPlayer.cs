/*
 * Plays the skill cut-in: a slide animation chosen by the current skill attribute, a name
 * animation, and a sound effect. Start caches the two scene objects by name. PlaySkillCutin reads
 * SkillAttr from the UIManager object's BtnReceiver, or from its SoloBtnReceiver when there is no
 * BtnReceiver.
 */
using UnityEngine;
using Gemini;

public class SoloCutinPlayer : MonoBehaviour {
	
	public GameObject SkillCutinWrapper;
	public GameObject CutinName;
	
	private	BtnReceiver uiManager;
	private SoloBtnReceiver soloUiManager;
	// Use this for initialization
	void Start () {
		SkillCutinWrapper = GameObject.Find ("cutin_wrapper");
		CutinName = GameObject.Find ("cutin_name");
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void PlaySkillCutin ()
	{
		uiManager = GameObject.Find ("UIManager").GetComponent<BtnReceiver> ();
		// GetComponent yields null when UIManager carries no BtnReceiver, which selects the solo
		// branch.
		if (uiManager == null) {
			soloUiManager = GameObject.Find ("UIManager").GetComponent<SoloBtnReceiver> ();
			Animator animation = SkillCutinWrapper.GetComponent<Animator> ();
			Animator cutinAni = CutinName.GetComponent<Animator> ();
			// The state name is built from SkillAttr's string form, so "cutin_slide_" plus "X"
			// plays the state "cutin_slide_X".
			animation.Play ("cutin_slide_" + soloUiManager.SkillAttr.ToString ());

			cutinAni.Play ("skill_cutin_name");
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_00"));

		} else {
			Animator animation = SkillCutinWrapper.GetComponent<Animator> ();
			Animator cutinAni = CutinName.GetComponent<Animator> ();
			animation.Play ("cutin_slide_" + uiManager.SkillAttr.ToString ());
			
			cutinAni.Play ("skill_cutin_name");
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_00"));

		}
	}
}
