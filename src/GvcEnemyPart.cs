/*
 * Ordinary enemy slot that adds an HP bar scaled by remaining HP, an attribute-specific gauge
 * sprite, and animation and sound for each action, while shared state stays in GvcEnemy. Down
 * plays the down animation and then calls Dead 2 s later, which hides the bars and the whole
 * object. Skill picks which animation to play from the lists present in a delta.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class GvcEnemyPart : GvcEnemy
{
	public SpriteRenderer EnemyHpBar;
	public SpriteRenderer EnemyHpGage;

	/// <summary>
	/// The bar's x scale at full HP, captured in Awake before any SetHp call.
	/// </summary>
	private float maxScaleHpBar;

	private void Awake()
	{
		maxScaleHpBar = EnemyHpBar.transform.localScale.x;
	}

	private void Start()
	{
	}

	// Update is called once per frame
	private void Update()
	{
	}

	public override void Initialize( JSONObject memberData )
	{
		base.Initialize( memberData );

		// The bars are shown only for an enemy that is alive after base initialization.
		if( IsAlive )
		{
			EnemyHpBar.gameObject.SetActive( true );
			EnemyHpGage.gameObject.SetActive( true );
		}
		else
		{
			EnemyHpBar.gameObject.SetActive( false );
			EnemyHpGage.gameObject.SetActive( false );
		}
	}

	public override void SetAttribute( int attribute )
	{
		base.SetAttribute( attribute );

		string attributeName = string.Empty;
		// Only attributes 1 to 3 choose a gauge sprite, and any other value leaves the name empty.
		if( attribute == 1 ) attributeName = "GvcEnemyHpGage01";
		else if( attribute == 2 ) attributeName = "GvcEnemyHpGage02";
		else if( attribute == 3 ) attributeName = "GvcEnemyHpGage03";

		Sprite sprite = ImageUtil.GetSprite( "Image/uguiAtlas/gvc", attributeName );
		EnemyHpGage.sprite = sprite;
	}

	public override void SetHp( long currentHp, long maxHp )
	{
		base.SetHp( currentHp, maxHp );

		Vector3 hpScale = EnemyHpBar.transform.localScale;
		// The scale is proportional to the remaining HP. For example, a full scale of 2 with 300
		// of 1200 HP gives 0.5.
		hpScale.x = maxScaleHpBar * (( float )currentHp / ( float )maxHp );
		EnemyHpBar.transform.localScale = hpScale;

		this.EnemyStatus.SetHp( currentHp );
	}

	public override void Standby( float speed )
	{
		this.SpeedForStandby = speed;
		StartCoroutine( playAnimator( "GvcPartStandby", speed, 0.0f ));
	}

	public override void Attack()
	{
		StartCoroutine( playAnimator( "GvcPartAttack", 1.0f, 0.0f ));
		playSe( "attack" );
	}

	public override void Buff()
	{
		StartCoroutine( playAnimator( "GvcPartBuff", 1.0f, 0.0f ));
		playSe( "buff" );
	}

	public override void Debuff( long score = 0 )
	{
		StartCoroutine( playAnimator( "GvcPartDebuff", 1.0f, 0.0f ));
		playSe( "debuff" );
		base.Debuff( score );
	}

	public override void Recovery()
	{
		StartCoroutine( playAnimator( "GvcPartRecovery", 1.0f, 0.0f ));
		playSe( "recovery" );
	}

	public override void Damage( long score )
	{
		StartCoroutine( playAnimator( "GvcPartDamage", 1.0f, 0.0f ));
		playSe( "damage" );
		base.Damage( score );
	}

	/// <summary>
	/// IsAnger is cleared immediately, while Dead runs 2 s later through iDown.
	/// </summary>
	public override void Down( long score = 0 )
	{
		base.Down( score );
		StartCoroutine( iDown() );
		this.IsAnger = false;
	}

	private IEnumerator iDown()
	{
		StartCoroutine( playAnimator( "GvcPartDown", 1.0f, 0.0f ));
		yield return new WaitForSeconds( 2.0f );
		this.Dead();
	}

	public override void Dead()
	{
		base.Dead();
		this.EnemyHpBar.gameObject.SetActive( false );
		this.EnemyHpGage.gameObject.SetActive( false );
		this.gameObject.SetActive( false );
	}

	/// <summary>
	/// Only a living enemy reacts, and IsAnger becomes true only after the delay, when the
	/// animation and sound start.
	/// </summary>
	public override void Anger( float delay = 0.0f )
	{
		if( this.IsAlive ) StartCoroutine( iAnger( delay ));
	}

	private IEnumerator iAnger( float delay )
	{
		yield return new WaitForSeconds( delay );
		StartCoroutine( playAnimator( "GvcPartAnger", 1.0f, 0.0f ) );
		playSe( "anger" );
		IsAnger = true;
	}

	public override void AngerCools()
	{
		this.IsAnger = false;
	}

	/// <summary>
	/// With an attacked list plus any buff, debuff or recovered list, this plays Attack with its
	/// sound. An attacked list alone, or only the other lists, plays Skill. No lists plays nothing.
	/// The delay returned is always 2 s.
	/// </summary>
	public override float Skill( JSONObject deltaData )
	{
		float waitSeconds = 2.0f;

		if( deltaData == null )
		{
			Skill();
			return waitSeconds;
		}

		JSONObject attackedUserList = deltaData.GetObject( "attacked_user_list" );
		JSONObject buffEnemyList = deltaData.GetObject( "buff_enemy_list" );
		JSONObject debuffUserList = deltaData.GetObject( "debuff_user_list" );
		JSONObject force_drain_uid = deltaData.GetObject( "recovered_user_list" );

		if( attackedUserList != null )
		{
			if( buffEnemyList != null || debuffUserList != null || force_drain_uid != null )
			{
				Attack();
			}
			else
			{
				Skill();
			}
		}
		else if( buffEnemyList != null || debuffUserList != null || force_drain_uid != null )
		{
			Skill();
		}

		return waitSeconds;
	}

	/// <summary>
	/// Unlike the other actions, Skill plays no sound effect.
	/// </summary>
	public override void Skill()
	{
		StartCoroutine( playAnimator( "GvcPartSkill", 1.0f, 0.0f ));
	}
}
