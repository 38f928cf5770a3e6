/*
 * Boss variant of GvcEnemy that maps each action to a named Animator state and sound key, and
 * mirrors HP and attribute onto a boss HP gauge and the status panel. Defeat is staged: Down plays
 * the down animation, waits 3.5 seconds, then marks the boss dead without replaying it, while Dead
 * called directly jumps to the end of that animation. Anger mode runs two callbacks set through
 * SetActionForAngerMode, and anger has no visible effect until they are set. Skill picks an
 * animation from the effect lists a server delta contains and returns how long to wait for it.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
using Gemini;

public class GvcEnemyBoss : GvcEnemy
{
	public GvcBossHpGage BossHpGage;

	/// <summary>
	/// Callbacks run when anger mode starts and stops; either may be null, and each call site
	/// checks for that.
	/// </summary>
	private System.Action startAngerMode;
	private System.Action stopAngerMode;
	
	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{

	}
	
	/// <summary>
	/// 属性をセット
	/// </summary>
	/// <param name="attribute">Attribute.</param>
	public override void SetAttribute(int attribute)
	{
		base.SetAttribute (attribute);
		this.BossHpGage.SetBossAttribute (attribute);
	}

	/// <summary>
	/// HPをセット
	/// </summary>
	/// <param name="currentHp">Current hp.</param>
	/// <param name="maxHp">Max hp.</param>
	public override void SetHp(long currentHp, long maxHp)
	{
		base.SetHp (currentHp, maxHp);
		// The gauge and status panel are updated on every HP set, including from Initialize and
		// Refresh.
		this.BossHpGage.UpdateHpBar (currentHp, maxHp);
		this.EnemyStatus.SetHp (currentHp);
	}

	/// <summary>
	/// 待機
	/// </summary>
	public override void Standby(float speed)
	{
		// Stored so the current standby speed can be read back from SpeedForStandby.
		SpeedForStandby = speed;
		StartCoroutine (this.playAnimator ("GvcBossStandby", speed));
	}
	/// <summary>
	/// 攻撃
	/// </summary>
	public override void Attack()
	{
		this.StartCoroutine (this.playAnimator ("GvcBossAttack_001"));
		this.playSe ("attack");
	}
	/// <summary>
	/// バフ
	/// </summary>
	public override void Buff()
	{
		this.StartCoroutine (this.playAnimator ("GvcBossBuff"));
		this.playSe ("buff");
	}
	/// <summary>
	/// Debuff
	/// </summary>
	public override void Debuff(long score = 0)
	{
		this.StartCoroutine (this.playAnimator ("GvcBossDebuff"));
		this.playSe ("debuff");
		// The base call shows the damage number only when score is positive.
		base.Debuff (score);
	}
	/// <summary>
	/// 回復
	/// </summary>
	public override void Recovery()
	{
		this.StartCoroutine (this.playAnimator ("GvcBossRecovery"));
		this.playSe ("recovery");
	}
	/// <summary>
	/// ダメージ
	/// </summary>
	public override void Damage(long score)
	{
		this.StartCoroutine (this.playAnimator ("GvcBossDamage"));
		this.playSe ("damage");
		base.Damage (score);
	}
	/// <summary>
	/// 撃破
	/// </summary>
	public override void Down(long score = 0)
	{
		base.Down (score);
		
		// The down sequence runs as its own coroutine, so the anger stop below happens at once,
		// not after the 3.5 second wait.
		StartCoroutine (iDown ());

		if (this.IsAnger) {
			this.IsAnger = false;
			
			if (this.stopAngerMode != null) {
				this.stopAngerMode ();
			}
		}
	}
	IEnumerator iDown()
	{
		this.StartCoroutine (this.playAnimator ("GvcBossDown_002"));
		this.playSe ("down");
		
		yield return new WaitForSeconds (3.5f);
		
		// false skips replaying the down animation, which this coroutine has already started.
		this.Dead (false);
	}
	/// <summary>
	/// 死亡演出
	/// </summary>
	public virtual void Dead(bool doPlayAnimation)
	{
		base.Dead ();
		if (doPlayAnimation) {
			// normalizedTime 1 starts the down state at its end, so a boss loaded already dead
			// appears in its final down pose at once.
			this.StartCoroutine (this.playAnimator ("GvcBossDown_002", 1f, 1f));
		}
	}
	/// <summary>
	/// 死亡
	/// </summary>
	public override void Dead()
	{
		this.Dead (true);
	}

	/// <summary>
	/// 怒りモード開始
	/// </summary>
	/// <param name="delay">Delay.</param>
	public override void Anger(float delay = 0f)
	{
		// A dead boss never becomes angry; IsAnger is set at once, while the start callback waits
		// for the delay.
		if (this.IsAlive) {
			IsAnger = true;
			StartCoroutine (iAnger(delay));
		}
	}
	IEnumerator iAnger(float delay)
	{
		yield return new WaitForSeconds (delay);
		// Rechecked after the wait, so AngerCools or death during the delay cancels the start.
		if (this.IsAnger && this.IsAlive && this.startAngerMode != null) {
			this.startAngerMode ();
		}
	}
	/// <summary>
	/// 怒りモードクールダウン
	/// </summary>
	public override void AngerCools()
	{
		this.IsAnger = false;

		if (this.stopAngerMode != null) {
			this.stopAngerMode ();
		}
	}

	/// <summary>
	/// スキル・リーダー
	/// </summary>
	/// <returns>アニメーション再生時間</returns>
	public override float Skill(JSONObject deltaData)
	{
		// Default wait when the delta is null, has no special attack, or carries no effect lists.
		float playSeconds = 2.0f;

		if (deltaData == null) {
			this.Skill ();
			return playSeconds;
		}
		
		bool isSpecial = deltaData.GetObject ("skill").GetBoolean ("is_special_attack");
		if(isSpecial) {
			this.SpecialAttack();
			playSeconds = 3.0f;
			return playSeconds;
		}
		
		// NOTE: 効果はサーバー側で判定される仕様なので、フロント側では下記情報から判断し、適切なモーションを実行する
		JSONObject attackedUserList = deltaData.GetObject ("attacked_user_list");
		JSONObject buffEnemyList = deltaData.GetObject ("buff_enemy_list");
		JSONObject debuffUserList = deltaData.GetObject ("debuff_user_list");
		JSONObject recoveredUserList = deltaData.GetObject ("recovered_user_list");
		
		// An attack together with any other effect plays the normal attack, and an attack alone
		// plays the special attack but keeps the 2 second wait; no attack with other effects plays
		// the skill, and no lists at all play nothing.
		if (attackedUserList != null ) {
			if (buffEnemyList != null || debuffUserList != null || recoveredUserList != null )
			{
				this.Attack ();
			} else {
				this.SpecialAttack ();
			}
		}
		else if (buffEnemyList != null || debuffUserList != null || recoveredUserList != null )
		{
			this.Skill ();
		}

		return playSeconds;
	}
	/// <summary>
	/// スキル
	/// </summary>
	public override void Skill()
	{
		this.StartCoroutine (this.playAnimator ("GvcBossSkill"));
		this.playSe ("skill");
	}
	/// <summary>
	/// 特殊攻撃
	/// </summary>
	public void SpecialAttack()
	{
		this.StartCoroutine (this.playAnimator ("GvcBossAttack_002"));
		this.playSe ("special_attack");
	}
	
	/// <summary>
	/// 逃亡
	/// </summary>
	public void Escape()
	{
		this.StartCoroutine (this.playAnimator ("GvcBossEscape"));
		this.playSe ("escape");
	}

	/// <summary>
	/// 瀕死ダウン
	/// </summary>
	public void MortalDown()
	{
		this.StartCoroutine (this.playAnimator ("GvcBossDown_001"));
		this.playSe ("mortal_down");
	}

	/// <summary>
	/// アート
	/// </summary>
	public void Art()
	{
		this.StartCoroutine (this.playAnimator ("GvcBossArt"));
		this.playSe ("art");
	}
	
	/// <summary>
	/// 登場演出
	/// </summary>
	/// <param name="speed">Speed.</param>
	public void Appear(float speed = 1f)
	{
		this.StartCoroutine (this.playAnimator ("GvcBossAppear", speed));
		// A speed of zero or less plays the state without the appear sound.
		if (speed > 0) {
			this.playSe ("appear");
		}
	}

	/// <summary>
	/// 怒りモードの開始・終了時の処理をセット
	/// </summary>
	/// <param name="startAction">Start action.</param>
	/// <param name="stopAction">Stop action.</param>
	public void SetActionForAngerMode(System.Action startAction, System.Action stopAction)
	{
		this.startAngerMode = startAction;
		this.stopAngerMode = stopAction;
	}
}
