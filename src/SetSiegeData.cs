/*
 * Copies the siege object of a JSON message into the single SiegeData held in SiegeParam,
 * overwriting its fields in place. Initialize and DataUpdate do the same work, and both keep the
 * previous values when siege is absent.
 */
using UnityEngine;
using System.ComponentModel.Design;
using Boomlagoon.JSON;

public class SetSiegeData : MonoBehaviour
{
	//Siegeクラスを格納
	public SiegeData SiegeParam = new SiegeData ();


	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}


	/// <summary>
	/// 初期化。json解析&リストに格納
	/// </summary>
	public void Initialize (JSONObject data)
	{
		//変数に代入
		JSONObject data_siege = data.GetObject ("siege");

		//引数のDataが正常かを判定
		if (data_siege == null) {
			return;
		}

		setData (data_siege);
	}


	/// <summary>
	/// SiegeData値を設定する
	/// </summary>
	private void setData (JSONObject data)
	{
		JSONObject data_siege = data;

		//クラスにjsonの情報をセット
		SiegeParam.SiegeMode = (int)data_siege.GetNumber ("siege_mode");
		SiegeParam.CanCannon = data_siege.GetBoolean ("can_cannon");
		SiegeParam.Hp = (int)data_siege.GetNumber ("hp");
		SiegeParam.IsFinished = data_siege.GetBoolean ("is_finished");
		SiegeParam.LimitTime = (long)data_siege.GetNumber ("limit_time");
		SiegeParam.StartTime = (long)data_siege.GetNumber ("start_time");
		SiegeParam.MaxHP = (int)data_siege.GetNumber ("max_hp");
	}


	public void DataUpdate (JSONObject data)
	{
		JSONObject data_siege = data.GetObject ("siege");
		if (data_siege == null) {
			return;
		}
		
		setData (data_siege);
	}

}

/// <summary>
/// Every field starts at zero or false until setData overwrites it.
/// </summary>
public class SiegeData
{
	private int addDefense = 0;

	private bool canCannon = false;

	private int defense = 0;

	private int gvgSiegeDataId = 0;

	private int hp = 0;

	private bool isFinished = false;

	private long limitTime = 0;

	private long startTime = 0;

	private int maxHP = 0;

	private int siegeLoseCount = 0;

	private int siegeWinCount = 0;

	//0:安土&防衛　1:通常の戦場 2:包囲戦
	private int siegeMode = 0;

	public int SiegeMode {
		get {
			return this.siegeMode;
		}
		set {
			this.siegeMode = value;
		}
	}

	public bool CanCannon {
		get {
			return this.canCannon;
		}
		set {
			this.canCannon = value;
		}
	}

	public int Hp {
		get {
			return this.hp;
		}
		set {
			this.hp = value;
		}
	}

	public bool IsFinished {
		get {
			return this.isFinished;
		}
		set {
			this.isFinished = value;
		}
	}

	public long LimitTime {
		get {
			return this.limitTime;
		}
		set {
			this.limitTime = value;
		}
	}

	public long StartTime {
		get {
			return this.startTime;
		}
		set {
			this.startTime = value;
		}
	}

	public int MaxHP {
		get {
			return this.maxHP;
		}
		set {
			this.maxHP = value;
		}
	}

}
