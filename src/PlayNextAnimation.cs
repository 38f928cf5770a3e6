/*
 * Drives a boss animator from the public int start_value, which Update checks every frame: 2 turns
 * on attack movement and is_attack, 3 plays damage and 4 plays death. Damage and death reset
 * start_value to 0 so they run once; 2 is cleared only by bossAttackMove, once the boss is back at
 * its start after an attack. bossAttackMove and goToIdle are coroutines sharing the same flags and
 * positions.
 */
using UnityEngine;
using System.Collections;
using DiceKit;

public class PlayNextAnimation : MonoBehaviour
{
	private GameObject BossWrapper;
	private Vector3 BossStartingPosition;
	private Vector3 BossAttackPosition;
	private Vector3 movement;
	public int start_value;
	public int stop_value;
	private bool start_flag;
	private bool final_flag;
	private bool attack_once;
	private bool attack_move;
	public bool boss_dead;

	void Start ()
	{
		this.start_flag = true;
		this.final_flag = false;
		this.attack_once = false;
		this.attack_move = false;
		// The attack point lies 0.3 right of the starting local position and each step moves 0.02,
		// so a trip takes 15 steps each way.
		Vector3 X_change = new Vector3 (0.3f, 0f, 0f);
		this.BossWrapper = this.gameObject;
		this.BossStartingPosition = this.BossWrapper.transform.localPosition;
		this.movement = new Vector3 (0.02f, 0f, 0f);
		this.BossAttackPosition = this.BossStartingPosition + X_change;
	}

	private void bossAttack ()
	{

		Debug.Log ("死ぬ間際に殴る");

	}

	/// <summary>
	/// Each call waits 0.1 s and moves one step: forward while start_flag is set, back once the
	/// attack point sets final_flag. Unity's Vector3 == allows a small tolerance, so summed 0.02
	/// steps still match both points.
	/// </summary>
	private IEnumerator bossAttackMove ()
	{

		yield return new WaitForSeconds (0.1F);
		//最初のポジションに戻った時に
		if (this.BossWrapper.transform.localPosition == this.BossStartingPosition) {
			this.start_flag = true;
			this.final_flag = false;
			if (attack_once) {
				if (attack_move) {
					// Back at the start after an attack, the cycle ends: flags clear, layer 1 gets
					// full weight and is_attack goes false.
					this.start_value = 0;
					this.attack_once = false;
					this.attack_move = false;
					this.gameObject.GetComponent<Animator> ()
						.SetLayerWeight (1, 1.0f);
					this.GetComponent<Animator> ()
						.SetBool ("is_attack", false);

				}
			}



		} else if (this.BossWrapper.transform.localPosition == this.BossAttackPosition) {//攻撃の最終ポジションに行ったら

			this.start_flag = false;
			this.final_flag = true;
			this.attack_once = true;
		}


		if (! this.final_flag && this.start_flag) {

			this.bossAttackMovement ();

		} else if (this.final_flag && ! this.start_flag) {

			this.bossAttackReturnMovement ();

		}

	}


	private void bossDamaged ()
	{
		BossWrapper.GetComponent<Animator> ().Play ("boss_damaged");
		// Cleared first so Update does not replay the clip next frame; with boss_dead set, death
		// follows at once.
		this.start_value = 0;
		if (this.boss_dead) {

			this.bossDeath ();

		}

	}



//被ダメージへの切り替わるときのダメージ仕様
	private IEnumerator goToIdle (int previous_state)
	{
		this.BossWrapper.GetComponent<Animator> ().Play ("EmptyDummy");
		yield return new WaitForSeconds (1.0f);
		// After one second, states 2 and 3 reset start_value and return to boss_idle; 0 and 1 do
		// nothing more.
		switch (previous_state) {

		case 0:
			//何もしない
			//待機状態からの警策は特にない
			break;

		case 1:
			//待機状態　何もしない
			break;

		case 2:
			//被ダメ
			this.BossWrapper.GetComponent<Animator> ().Play ("EmptyDummy");
			this.start_value = 0;
			this.BossWrapper.GetComponent<Animator> ().Play ("boss_idle");

			break;
		case 3:

			//死亡状態
			this.BossWrapper.GetComponent<Animator> ().Play ("EmptyDummy");
			this.start_value = 0;
			this.BossWrapper.GetComponent<Animator> ().Play ("boss_idle");
			break;
		}
	}

	private void bossAttackMovement ()
	{

		if (this.attack_move) {
			Vector3 newPosition = this.BossWrapper.transform.localPosition;
			newPosition += this.movement;
			this.BossWrapper.transform.localPosition = newPosition;
		}
	}

	private void bossAttackReturnMovement ()
	{
		if (this.attack_move) {
			Vector3 newPosition = this.BossWrapper.transform.localPosition;
			newPosition -= this.movement;
			this.BossWrapper.transform.localPosition = newPosition;
		}
	}
	// Update is called once per frame
	void Update ()
	{
		if (this.start_value == 2) {
			this.attack_move = true;
			this.GetComponent<Animator> ()
				.SetBool ("is_attack", true);
			this.bossAttack ();
		}
		if (this.start_value == 3) {
			this.bossDamaged ();
		}
		if (this.start_value == 4) {

			this.bossDeath ();

		}
	}


	void bossDeath ()
	{


		this.gameObject.transform.FindChild ("Boss").gameObject.SetActive (false);
		GetComponent<Animator> ().Play ("boss_death");
		// Find sees only active objects, so once Boss_effect is hidden later calls skip it.
		if (GameObject.Find ("Boss_effect") != null) {
			GameObject.Find ("Boss_effect").SetActive (false);
		}
		this.start_value = 0;
	}

	public void stopGameObjectAnimation (string gameObjectNameToStop)
	{
		GameObject.Find (gameObjectNameToStop).GetComponent<Animation> ().Stop ();
	}

	public void playGameObjectAnimation (string gameObjectNameToPlay)
	{
		GameObject.Find (gameObjectNameToPlay).GetComponent<Animation> ().Play ();
	}

}
