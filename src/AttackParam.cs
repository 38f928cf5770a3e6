using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;
/// <summary>
/// Plain holder for one attack. Every field keeps its default (null, false or 0) until its setter
/// runs.
/// </summary>
public class AttackParam {

	//非静的メンバ変数
	protected string acMessage; //行動メッセージ取得用
	protected string uid; //攻撃者のuid取得用
	protected string attackSide; //攻撃者の陣営の場所
	protected bool isVanguard; //攻撃がヴァンガードだったか
	/// <summary>
	/// Defaults to 0 until set, so 0 cannot tell "not set" apart from a real position.
	/// </summary>
	protected int positionNum;
	/// <summary>
	/// Stays null until a list is assigned, so callers should check for null before iterating. The
	/// getter hands back the stored reference, so changes to it show up in every holder of this
	/// object.
	/// </summary>
	protected List<JSONObject> attackedUserList;

	public AttackParam() {

	}

	/// <summary>
	/// Gets or sets the ac message.
	/// </summary>
	/// <value>The ac message.</value>
	public string AcMessage
	{
		set
		{
			acMessage = value;
		}
		get
		{
			return acMessage;
		}
	}
	/// <summary>
	/// Gets or sets the uid.
	/// </summary>
	/// <value>The uid.</value>
	public string Uid
	{
		set
		{
			uid = value;
		}
		get
		{
			return uid;
		}
	}
	/// <summary>
	/// Gets or sets the attack side.
	/// </summary>
	/// <value>The attack side.</value>
	public string AttackSide
	{
		set
		{
			attackSide = value;
		}
		get
		{
			return attackSide;
		}
	}
	/// <summary>
	/// Gets or sets a value indicating whether this instance is vanguard.
	/// </summary>
	/// <value><c>true</c> if this instance is vanguard; otherwise, <c>false</c>.</value>
	public bool IsVanguard
	{
		set
		{
			isVanguard = value;
		}
		get
		{
			return isVanguard;
		}
	}
	/// <summary>
	/// Gets or sets the position number.
	/// </summary>
	/// <value>The position number.</value>
	public int PositionNum
	{
		set
		{
			positionNum = value;
		}
		get
		{
			return positionNum;
		}
	}
	/// <summary>
	/// Gets or sets the attacked user list.
	/// </summary>
	/// <value>The attacked user list.</value>
	public List<JSONObject> AttackedUserList
	{
		set
		{
			// Stores the caller's list itself, so later changes the caller makes to that list show
			// up here.
			attackedUserList = value;
		}
		get
		{
			return attackedUserList;
		}
	}
}
