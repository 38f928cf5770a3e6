/*
 * Plays a skill cut-in: it reads the skill attribute from whichever receiver component is on the
 * "UIManager" object, then starts the matching slide animation, the name animation and a sound
 * effect. Start replaces both public fields with scene objects found by name.
 */
using UnityEngine;
using Arena;
using Gemini;
using UnityEngine.UI;
public class PVCutinPlayer : MonoBehaviour
{
    public GameObject SkillCutinWrapper;
    public GameObject CutinName;
    private PVBtnReceiver uiManager;
    private SoloBtnReceiver soloUiManager;
    // Use this for initialization
    void Start()
    {
        SkillCutinWrapper = GameObject.Find("cutin_wrapper");
        CutinName = GameObject.Find("cutin_name");
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void PlaySkillCutin()
    {
        uiManager = GameObject.Find("UIManager").GetComponent<PVBtnReceiver>();
        // With no PVBtnReceiver on the object, this falls back to SoloBtnReceiver.
        if (uiManager == null)
        {
            soloUiManager = GameObject.Find("UIManager").GetComponent<SoloBtnReceiver>();
            Animator animator = SkillCutinWrapper.GetComponent<Animator>();
            Animator cutinAnimator = CutinName.GetComponent<Animator>();
            // The state name is built from the attribute, so a SkillAttr of 2 plays
            // "cutin_slide_2".
            animator.Play("cutin_slide_" + soloUiManager.SkillAttr);
            cutinAnimator.Play("skill_cutin_name");
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_00"));
        }
        else
        {
            Animator animator = SkillCutinWrapper.GetComponent<Animator>();
            Animator cutinAnimator = CutinName.GetComponent<Animator>();
            animator.Play("cutin_slide_" + uiManager.SkillAttr);
            cutinAnimator.Play("skill_cutin_name");
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_00"));
        }
    }

}
