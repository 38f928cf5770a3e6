/*
 * Base for enemies in the battle view. It holds rank, name, attribute, HP and the alive and anger
 * flags, reads them from a member JSON in Initialize and Refresh, and leaves each animated action
 * to subclasses. Reaction reads a server delta, finds this enemy's entry by its rank in the
 * attacked, buff, debuff and recovered lists, and runs at most one reaction in a fixed priority.
 * playSe and playAnimator give subclasses sound playback driven by a JSON setting and an animation
 * runner that flags IsPlayAction while a state plays. Sounds play only after SetSeSetting has been
 * called, and Initialize needs EnemyStatus assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Boomlagoon.JSON;
using Gemini;

public abstract class GvcEnemy : MonoBehaviour
{
	/// <summary>
	/// 属性が火を指す値
	/// </summary>
	public const int ATTRIBUTE_FIRE = 1;
	/// <summary>
	/// 属性が水を指す値
	/// </summary>
	public const int ATTRIBUTE_WATER = 2;
	/// <summary>
	/// 属性が風を指す値
	/// </summary>
	public const int ATTRIBUTE_WIND = 3;

	public Animator EnemyAnimator;

	public GvcEnemyStatus EnemyStatus;

	public GameObject TargetObject;
	public Button TargetSelectButton;

	public Animator DamageAnimator;
	public Text DamageScore;

	/// <summary>
	/// SEの再生設定
	/// </summary>
	JSONObject seSetting;

	/// <summary>
	/// ランク
	/// </summary>
	public int Rank;
	/// <summary>
	/// 名前
	/// </summary>
	public string Name;
	/// <summary>
	/// 現在HP
	/// </summary>
	public long CurrentHp;
	/// <summary>
	/// 最大HP
	/// </summary>
	public long MaxHp;
	/// <summary>
	/// 属性
	/// </summary>
	public int Attribute;
	/// <summary>
	/// 生存しているか
	/// </summary>
	public bool IsAlive;
	/// <summary>
	/// アニメ中かどうか
	/// </summary>
	public bool IsPlayAction;

	/// <summary>
	/// 怒りモードかどうか
	/// </summary>
	public bool IsAnger;

	/// <summary>
	/// Default 1 means normal speed; GvcEnemyBoss.Standby overwrites it with the speed it plays at.
	/// </summary>
	public float SpeedForStandby = 1.0f;
	
	/// <summary>
	/// 待機
	/// </summary>
	public abstract void Standby(float speed);
	/// <summary>
	/// 攻撃
	/// </summary>
	public abstract void Attack();
	/// <summary>
	/// バフ
	/// </summary>
	public abstract void Buff();
	/// <summary>
	/// 回復
	/// </summary>
	public abstract void Recovery();
	/// <summary>
	/// 怒りモード
	/// </summary>
	/// <param name="delay">Delay.</param>
	public abstract void Anger(float delay = 0f);
	/// <summary>
	/// 怒りモードを解除する
	/// </summary>
	public abstract void AngerCools();

	/// <summary>
	/// スキル・リーダー
	/// </summary>
	/// <returns>アニメーション再生時間</returns>
	public abstract float Skill(JSONObject deltaData);
	/// <summary>
	/// スキル
	/// </summary>
	public abstract void Skill();
	
	// Use this for initialization
	void Start ()
	{
	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="memberData">Member data.</param>
	public virtual void Initialize(JSONObject memberData)
	{
		// Rank is read from gvc_enemy_data; it is also the key Reaction uses to find this enemy in
		// each delta list.
		this.Rank = (int)memberData.GetObject ("gvc_enemy_data").GetNumber ("member_rank");

		this.Name = memberData.GetObject ("enemy_data").GetString ("enemy_name");
		this.EnemyStatus.SetName (this.Name);

		int attribute = (int)memberData.GetObject ("enemy_data").GetNumber ("attribute");
		// Goes through SetAttribute and SetHp so that overrides can update their own displays.
		this.SetAttribute (attribute);
		
		// Read as long, the same as in Refresh.
		long hp = (long)memberData.GetObject ("gvc_enemy_data").GetNumber ("hp");
		long hpMax = (long)memberData.GetObject ("gvc_enemy_data").GetNumber ("hp_max");
		this.SetHp (hp, hpMax);

		// An enemy loaded with zero or negative HP is marked dead and runs Dead at once, which
		// also cools any anger.
		if (hp > 0) {
			this.IsAlive = true;
		} else {
			this.IsAlive = false;
			this.Dead();
		}
		
		bool angry = memberData.GetBoolean ("is_angry");
		// Anger starts only when the enemy is not already angry, so loading the same state again
		// does not restart it.
		if (angry && !this.IsAnger) {
			this.Anger(0);
		}
	}
	/// <summary>
	/// 敵を非表示にする
	/// </summary>
	public virtual void Clear()
	{
		// 以前にロードされたアニメーターが存在していれば削除
		if (this.EnemyAnimator != null) {
			// Destroys the whole object carrying the animator, then hides this enemy along with
			// its target marker, select button and status panel.
			Destroy(this.EnemyAnimator.gameObject);
		}
		
		this.gameObject.SetActive(false);
		this.TargetObject.SetActive(false);
		this.TargetSelectButton.gameObject.SetActive(false);
		this.EnemyStatus.gameObject.SetActive(false);
	}

	/// <summary>
	/// 属性をセット
	/// </summary>
	/// <param name="attribute">Attribute.</param>
	public virtual void SetAttribute(int attribute)
	{
		this.Attribute = attribute;
	}

	/// <summary>
	/// HPをセット
	/// </summary>
	/// <param name="currentHp">Current hp.</param>
	/// <param name="maxHp">Max hp.</param>
	public virtual void SetHp(long currentHp, long maxHp)
	{
		this.CurrentHp = currentHp;
		this.MaxHp = maxHp;
	}

	/// <summary>
	/// 各敵のステータスを更新する
	/// </summary>
	/// <param name="memberData">Member data.</param>
	public virtual void Refresh(JSONObject memberData)
	{
		// Unlike Initialize, only HP is refreshed; the alive and anger flags are left as they are.
		long hp = (long)memberData.GetObject ("gvc_enemy_data").GetNumber ("hp");
		long hpMax = (long)memberData.GetObject ("gvc_enemy_data").GetNumber ("hp_max");

		this.SetHp (hp, hpMax);
	}

	/// <summary>
	/// SE再生情報をセット
	/// </summary>
	/// <param name="setting">Setting.</param>
	public void SetSeSetting(JSONObject setting)
	{
		this.seSetting = setting;
	}

	/// <summary>
	/// SE再生
	/// </summary>
	/// <param name="keyName">Key name.</param>
	protected virtual void playSe(string keyName)
	{
		// No setting means silence, not an error.
		if (this.seSetting == null) {
			return;
		}
		
		// A key maps either to one item or to an array of items, and a missing key plays nothing;
		// each item gets its own coroutine, so array entries play in parallel on their own delays.
		JSONObject item = this.seSetting.GetObject (keyName);
		if (item != null) {
			this.StartCoroutine( iPlaySe(item) );
			return;
		}
		
		JSONArray items = this.seSetting.GetArray (keyName);
		if (items != null) {
			for (int i = 0; i < items.Length; i++) {
				this.StartCoroutine( iPlaySe(items[i].Obj) );
			}
			return;
		}
	}
	
	IEnumerator iPlaySe(JSONObject playItem) {
		string seName = playItem.GetString ("name");
		float delaySeconds = 0f;

		// delay_seconds is optional; zero or less plays at once without yielding.
		if (playItem.ContainsKey ("delay_seconds")) {
			delaySeconds = (float)playItem.GetNumber ("delay_seconds");
		}
		
		if (delaySeconds > 0f) {
			yield return new WaitForSeconds (delaySeconds);
		}
		
		SoundManager.Instance.PlaySE( SoundMapper.Solve(seName) );
	}

	/// <summary>
	/// アニメーション再生
	/// </summary>
	/// <param name="stateName">State name.</param>
	/// <param name="speed">Speed.</param>
	protected virtual IEnumerator playAnimator(string stateName, float speed = 1f, float normalizedTime = 0f)
	{
		// IsPlayAction stays true for the length reported for layer 0 right after Play, then is
		// cleared; when calls overlap, each clears it as its own wait ends.
		this.IsPlayAction = true;
		
		this.EnemyAnimator.speed = speed;
		this.EnemyAnimator.Play (stateName, 0, normalizedTime);
		
		AnimatorStateInfo currentState = this.EnemyAnimator.GetCurrentAnimatorStateInfo (0);
		float playSeconds = currentState.length;
		
		yield return new WaitForSeconds (playSeconds);
		
		this.IsPlayAction = false;
	}
	
	/// <summary>
	/// Debuff
	/// </summary>
	public virtual void Debuff(long score = 0)
	{
		// The number pops up only for a positive score; a debuff with no damage shows nothing
		// here.
		if(score > 0) {
			this.DamageScore.text = score.ToString ();
			this.DamageAnimator.Play ("damage_jump");
		}
	}

	/// <summary>
	/// ダメージ
	/// </summary>
	public virtual void Damage(long score)
	{
		this.DamageScore.text = score.ToString ();
		this.DamageAnimator.Play ("damage_jump");
	}
	
	/// <summary>
	/// キル
	/// </summary>
	public virtual void Down(long score = 0)
	{
		// Down only hides the target marker and button; IsAlive is left for Dead to clear.
		this.TargetObject.SetActive (false);
		this.TargetSelectButton.gameObject.SetActive(false);
		
		if(score > 0) {
			this.DamageScore.text = score.ToString ();
			this.DamageAnimator.Play ("damage_jump");
		}
	}
	
	/// <summary>
	/// 死亡
	/// </summary>
	public virtual void Dead()
	{
		// Cools anger before clearing IsAlive and hiding the target marker and button.
		this.AngerCools ();
		this.IsAlive = false;
		this.TargetObject.SetActive (false);
		this.TargetSelectButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// 攻撃結果
	/// </summary>
	/// <param name="deltaData">Delta data.</param>
	public virtual void Reaction(JSONObject deltaData)
	{
		bool isAttacked = false;
		bool isBuffed = false;
		bool isDebuffed = false;
		bool isRecovered = false;
		long damage = 0;
		bool isKill = false;
		
		JSONObject attackedUserList = deltaData.GetObject ("attacked_user_list");
		if (attackedUserList != null) {
			// Each list is keyed by the rank as text, for example "3" for Rank 3.
			JSONObject userData = attackedUserList.GetObject (this.Rank.ToString ());
			if (userData != null) {
				bool isEnemy = userData.GetBoolean ("is_enemy");
				// Only entries flagged is_enemy count as hits on this enemy; damage and the kill
				// flag come from this entry alone, so damage stays 0 when no attack entry exists.
				if (isEnemy) {
					isAttacked = true;
					damage = (long)userData.GetNumber ("damage");
					isKill = userData.GetBoolean ("is_kill");
				}
			}
		}
		
		JSONObject buffedUserList = deltaData.GetObject ("buff_enemy_list");
		if (buffedUserList != null) {
			JSONObject userData = buffedUserList.GetObject (this.Rank.ToString ());
			if (userData != null) {
				isBuffed = true;
			}
		}
		
		JSONObject debuffedUserList = deltaData.GetObject ("debuff_enemy_list");
		if (debuffedUserList != null) {
			JSONObject userData = debuffedUserList.GetObject (this.Rank.ToString ());
			if (userData != null) {
				isDebuffed = true;
			}
		}
		
		JSONObject recoveredUserList = deltaData.GetObject ("recovered_user_list");
		if (recoveredUserList != null) {
			JSONObject userData = recoveredUserList.GetObject (this.Rank.ToString ());
			if (userData != null) {
				bool isEnemy = userData.GetBoolean ("is_enemy");
				if (isEnemy) {
					isRecovered = true;
				}
			}
		}

		// Priority is kill, then recovery, buff, debuff and plain damage; for example an entry
		// that is both attacked and buffed plays Buff and shows no damage number.
		if (isKill) {
			this.Down(damage);
		} else if (isRecovered) {
			this.Recovery ();
		} else if (isBuffed) {
			this.Buff ();
		} else if (isDebuffed) {
			this.Debuff (damage);
		} else if (isAttacked) {
			this.Damage (damage);
		}
	}
}
