using UnityEngine;

/// <summary>
/// 攻撃効果のリスト
/// </summary>
public class EffectList
{
	/// <summary>
	/// All five flags start as false, so a fresh instance and a reset one differ only in isKill.
	/// </summary>
	protected bool isAttacked; //攻撃で撃破されるか
	protected bool isDebuffed; //弱体化するか
	/// <summary>
	/// One flag covers both covering for another card and applying a buff, so readers cannot tell
	/// which one happened.
	/// </summary>
	protected bool isBuffed; //かばうか強化を行えるかどうか
	protected bool isRecovered; //回復するかどうか
	protected bool isKill; //カードを撃破するかどうか

	/// <summary>
	/// Initializes a new instance of the <see cref="EffectList"/> class.
	/// </summary>
	public EffectList()
	{
		
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether this instance is attacked.
	/// </summary>
	/// <value><c>true</c> if this instance is attacked; otherwise, <c>false</c>.</value>
	public bool IsAttacked
	{
		set
		{
			isAttacked = value;
		}
		get
		{
			return isAttacked;
		}
		
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether this instance is debuffed.
	/// </summary>
	/// <value><c>true</c> if this instance is debuffed; otherwise, <c>false</c>.</value>
	public bool IsDebuffed
	{
		set
		{
			isDebuffed = value;
		}
		get
		{
			return isDebuffed;
		}
		
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether this instance is buffed.
	/// </summary>
	/// <value><c>true</c> if this instance is buffed; otherwise, <c>false</c>.</value>
	public bool IsBuffed
	{
		set
		{
			isBuffed = value;
		}
		get
		{
			return isBuffed;
		}
		
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether this instance is recovered.
	/// </summary>
	/// <value><c>true</c> if this instance is recovered; otherwise, <c>false</c>.</value>
	public bool IsRecovered
	{
		set
		{
			isRecovered = value;
		}
		get
		{
			return isRecovered;
		}
		
	}

	/// <summary>
	/// Gets or sets a value indicating whether this instance kills a card.
	/// </summary>
	/// <value><c>true</c> if this instance kills a card; otherwise, <c>false</c>.</value>
	public bool IsKill
	{
		set
		{
			isKill = value;
		}
		get
		{
			return isKill;
		}
		
	}

	/// <summary>
	/// Resets the attacked, buffed, debuffed and recovered flags.
	/// </summary>
	public void AllReset()
	{
		// isKill is not cleared here, so it keeps its value across AllReset calls and must be set
		// to false separately.
		isAttacked = false;
		isBuffed = false;
		isDebuffed = false;
		isRecovered = false;
	}

}
