/*
 * Plays the skill cut-in. The wrapper and name objects are found by name at Start, and
 * PlaySkillCutin looks up the UI root's button and skill components on each call. When
 * GvcUIBtnObjects is present it also plays the wrapper slide chosen by the skill attribute, for
 * example cutin_slide_2; without it, only the name animation and the sound play.
 */
using UnityEngine;
using Boomlagoon.JSON;
using Aries.App.Battle;
using Aries.Util;
using Gemini;

public class GvcCutinPlayer : MonoBehaviour {
    public GameObject SkillCutinWrapper;
    public GameObject CutinName;
    
	private GvcUIBtnObjects uiManager;
	private GvcSkillAction skillManager;
    void Start() {
        SkillCutinWrapper = GameObject.Find("cutin_wrapper");
        CutinName = GameObject.Find("cutin_name");
    }

    void Update() {

    }
    
    public void PlaySkillCutin() {
		uiManager = GameObject.Find("UI_root_Canvas").GetComponent<GvcUIBtnObjects>();
		skillManager = GameObject.Find("UI_root_Canvas").GetComponent<GvcSkillAction>();
		
		if(uiManager == null) {
			Animator cutinanim = SkillCutinWrapper.GetComponent<Animator>();
			Animator namecutinanim = CutinName.GetComponent<Animator>();
			namecutinanim.Play("skill_cutin_name");
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_00"));
		} else {
			Animator cutinanim = SkillCutinWrapper.GetComponent<Animator>();
			Animator namecutinanim = CutinName.GetComponent<Animator>();
			cutinanim.Play("cutin_slide_" + skillManager.SkillAttr.ToString());
			namecutinanim.Play("skill_cutin_name");
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_00"));
		}
        
    }
}
