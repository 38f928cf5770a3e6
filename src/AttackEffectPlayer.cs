/*
 * Plays an attack animation and a matching sound effect on one of two scene-wide effect objects,
 * picked by the attack side the sibling ActionSpliter reports. Callers set ef_val first and then
 * call SelectEffect.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class AttackEffectPlayer : MonoBehaviour {

    public GameObject Attack;

    public GameObject AttackReverse;

    public string ef_val;

    private ActionSpliter actionSpliter;

    private string attackSide;

	// Use this for initialization
	void Start () {
        // GameObject.Find only returns active objects, so both effect objects must be active in
        // the scene when Start runs.
        Attack = GameObject.Find("Attack_Effects");
        AttackReverse = GameObject.Find("Reverse_Attack_Effects");
	}

    void Awake(){
        actionSpliter = GetComponent<ActionSpliter>();
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void SelectEffect(){
        playSlash();
    }

    private void playSlash(){
        attackSide = actionSpliter.AttackSide;
        Animator ef;
        // Only "lhs" uses the forward object; any other side, including null, uses the reversed
        // one.
        if(attackSide == "lhs"){
            ef = Attack.GetComponent<Animator>();
        }else{
            ef = AttackReverse.GetComponent<Animator>();
        }

        // Values other than slash, arrow and blow, such as "none", play neither an animation nor a
        // sound.
        if(ef_val == "slash"){
            ef.Play("ef_slash");
            Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_ATTACK_S_01"));
        }else if(ef_val == "arrow"){
            ef.Play("ef_arrow");
            Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_ATTACK_S_03"));
        }else if(ef_val == "blow"){
            ef.Play("ef_blow");
            Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_ATTACK_S_02"));
        }
    }
}
