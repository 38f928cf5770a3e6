/*
 * Plays an attack animation on the scene object named Attack_Effects, with a matching sound
 * effect, chosen by the string in ef_val whenever SelectEffect is called.
 */
using UnityEngine;
using Boomlagoon.JSON;

/// <summary>
/// Solo attack effect player.
/// </summary>
public class SoloAttackEffectPlayer : MonoBehaviour {

	public GameObject Slash;

	private SoloActionSpliter actionSpliter;

	private string attackSide;
	public string ef_val;

	void Start()
	{
		Slash = GameObject.Find("Attack_Effects");
	}

	void Awake()
	{
		actionSpliter = GetComponent<SoloActionSpliter>();
	}

	void Update()
	{

	}

    /// <summary>
    /// Selects the effect.
    /// </summary>
    public void SelectEffect()
    {
        this.playSlash();
    }

    /// <summary>
    /// Plays the slash.
    /// </summary>
    private void playSlash()
	{
		// Slash is found by name in Start, which overwrites any value set earlier; Find returns
		// null if no object with that name exists.
		Animator slashScript = Slash.GetComponent<Animator>();

		attackSide = actionSpliter.AttackSide;

		// Only the exact, case-sensitive values slash, arrow and blow are handled; any other
		// ef_val, including null, plays no animation and no sound.
		if (ef_val == "slash")
		{
			slashScript.Play("ef_slash");

			Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_ATTACK_S_01"));
		}
		else if (ef_val == "arrow")
		{
			slashScript.Play("ef_arrow");
			Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_ATTACK_S_03"));

		}
		else if (ef_val == "blow")
		{
			slashScript.Play("ef_blow");
			Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_ATTACK_S_02"));
		}

	}

}
