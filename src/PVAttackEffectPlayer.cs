/*
 * Plays an attack animation and sound on one of two effect objects, picking the object from the
 * sibling PVActionSpliter's attack side and the clip from ef_val.
 */
using UnityEngine;
using Gemini;

public class PVAttackEffectPlayer : MonoBehaviour {
	
	public GameObject Attack;
	public GameObject AttackReverse;
	
	public string ef_val;
	
	PVActionSpliter actionSpliter;
	string attackSide;
	
	// Use this for initialization
	void Start () {
		// Overwrites any Inspector assignment with the scene objects found by these names.
		Attack = GameObject.Find("Attack_Effects");
		AttackReverse = GameObject.Find("Reverse_Attack_Effects");
	}
	
	void Awake () {
		actionSpliter = this.GetComponent<PVActionSpliter>();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void SelectEffect()
	{
		playSlash();
	}
	
	void playSlash(){
		attackSide = actionSpliter.AttackSide;
		Animator slash;
		// Any side other than "lhs" uses the reverse effects object.
		if(attackSide=="lhs"){
			slash = Attack.GetComponent<Animator>();
		}else{
			slash = AttackReverse.GetComponent<Animator>();
		}
		// Any other ef_val value plays no animation and no sound.
		if(ef_val=="slash"){
			slash.Play("ef_slash");
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_ATTACK_S_01"));
        }
        else if(ef_val=="arrow"){
			slash.Play("ef_arrow");
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_ATTACK_S_03"));
        }
        else if(ef_val=="blow"){
			slash.Play("ef_blow");
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_ATTACK_S_02"));
        }
	}
	
}
