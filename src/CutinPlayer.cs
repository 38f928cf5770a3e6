/*
 * Plays the skill cut-in animation and its sound effect. Start replaces the two inspector
 * references by finding objects by name. PlaySkillCutin looks up the UI root on each call. Without
 * UIBtnObjects there it plays only the name animation. Otherwise it also plays a slide animation
 * whose state name ends with the current SkillAttr.
 */
using UnityEngine;

using Gemini;

public class CutinPlayer : MonoBehaviour {
    public GameObject SkillCutinWrapper;
    public GameObject CutinName;
    UIBtnObjects uiManager;
    SkillAction skillManager;

    // Use this for initialization
    void Start () {
        SkillCutinWrapper = GameObject.Find ("cutin_wrapper");
        CutinName = GameObject.Find ("cutin_name");
    }
    
    // Update is called once per frame
    void Update () {
    
    }

    public void PlaySkillCutin(){
        // Both components are looked up on each call, so the UI root can appear after this
        // component has started.
        uiManager = GameObject.Find("UI_root_Canvas").GetComponent<UIBtnObjects>();
        skillManager = GameObject.Find("UI_root_Canvas").GetComponent<SkillAction>();
        if (uiManager == null) {
            Animator _skillCutinWrapper = SkillCutinWrapper.GetComponent<Animator> ();
            Animator _cutinName = CutinName.GetComponent<Animator> ();
            _cutinName.Play ("skill_cutin_name");
            SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_GVG_SKILL_00"));
        } else {
            Animator _skillCutinWrapper = SkillCutinWrapper.GetComponent<Animator> ();
            Animator _cutinName = CutinName.GetComponent<Animator> ();
            // The state name is built by joining strings, for example SkillAttr 2 gives
            // cutin_slide_2, so a matching Animator state has to exist.
            _skillCutinWrapper.Play ("cutin_slide_"+skillManager.SkillAttr);
            _cutinName.Play ("skill_cutin_name");
            SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_GVG_SKILL_00"));
        }
    }
}
