/*
 * Plays the attack hit effect on one of two scene effect objects. The action splitter on the same
 * object supplies the attacking side, and ef_val, set from outside before SelectEffect is called,
 * picks the animation state and the sound. Side "lhs" uses Attack_Effects, and any other side uses
 * Reverse_Attack_Effects.
 */
using UnityEngine;
using Gemini;
using Aries.App.Battle;
using Aries.FileManager;
using Aries.Util;
public class GvcAttackEffectPlayer : MonoBehaviour {

	public GameObject Attack;
	public GameObject AttackReverse;
	public string ef_val;
	private GvcActionSpliter actionSpliter;
	private string attackSide;
	
	void Start () {
		Attack = GameObject.Find("Attack_Effects");
        AttackReverse = GameObject.Find("Reverse_Attack_Effects");

	}
	
	void Awake () {
    
		actionSpliter = GetComponent<GvcActionSpliter>();
		
    }
	
	void Update () {
	
	}
	
	public void SelectEffect() {
		
		playSlash();
		
	}
	
	private void playSlash() {
		attackSide = actionSpliter.AttackSide;
		Animator effectAnim;
		if (attackSide == "lhs") {
			effectAnim = Attack.GetComponent<Animator>();
		}
		else {
			effectAnim = AttackReverse.GetComponent<Animator>();
		}
		
	    // Values other than slash, arrow and blow, including "none", play neither an animation nor
	    // a sound.
	    if (ef_val == "slash") {
			effectAnim.Play("ef_slash");
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_ATTACK_S_01"));
		}
	    else if (ef_val == "arrow") {
			effectAnim.Play("ef_arrow");
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_ATTACK_S_03"));
		}
	    else if (ef_val == "blow") {
			effectAnim.Play("ef_blow");
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_ATTACK_S_02"));
	    }
		else {}
		
		return;
	}
}
