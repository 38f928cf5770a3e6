/*
 * Loads the status.art array of a JSON object into ArtData entries in the public ArtList, in array
 * order, and keeps status.is_art_already_use behind the read-only IsArtFinished. Initialize and
 * DataUpdate read the same fields, but only DataUpdate empties the list first. When the art array
 * is absent both return early, leaving the list and flag as they were.
 */
using UnityEngine;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Text;
using Boomlagoon.JSON;

public class SetArtData : MonoBehaviour
{

	//isArtFinishedを外部からも参照できるようにする
	private bool isArtFinished = false;

	//ArtDataクラスを格納
	public List<ArtData> ArtList = new List<ArtData> ();

	/// <summary>
	/// No setter, so only Initialize and DataUpdate change the flag.
	/// </summary>
	public bool IsArtFinished {
		get {
			return this.isArtFinished;
		}
	}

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
		//アルト情報のみを切り出して引数に
		JSONArray data_arts = data.GetObject ("status").GetArray ("art");
		
		//引数のDataが正常じゃないと何もしない
		if (data_arts == null) {
			return;
		}
        // Initialize appends to the list, so calling it twice duplicates entries; DataUpdate
        // clears the list first.
        setList(data_arts);
        isArtFinished = data.GetObject("status").GetBoolean("is_art_already_use");
    }


	/// <summary>
	/// ArtListを設定する
	/// </summary>
	private void setList (JSONArray data)
	{
		JSONArray data_arts = data;


		// Each element yields one ArtData; duration and lead_time arrive as numbers and are cast
		// to long, so 30.9 becomes 30.
		for (int i = 0; i < data_arts.Length; i++) {
			//ArtDataクラスを定義
			ArtData a_date = new ArtData ();

			//クラスにjsonの情報をセット
			a_date.ArtEffect = data_arts [i].Obj.GetString ("art_effect");
			a_date.ArtId = data_arts [i].Obj.GetString ("art_id");
			a_date.ArtImg = data_arts [i].Obj.GetString ("art_img");
			a_date.ArtName = data_arts [i].Obj.GetString ("art_name");
			a_date.ArtRange = data_arts [i].Obj.GetString ("art_range");
			a_date.Duration = (long)data_arts [i].Obj.GetNumber ("duration");
			a_date.IsGuildAlreadyUsed = data_arts [i].Obj.GetBoolean ("is_guild_already_used");
			a_date.LeadTime = (long)data_arts [i].Obj.GetNumber ("lead_time");

			//リストにクラスを格納
			ArtList.Add (a_date);

		}
	}


	public void DataUpdate (JSONObject data)
	{

		JSONArray data_arts = data.GetObject ("status").GetArray ("art");
		if (data_arts == null) {
			return;
		}
		// Clearing first makes the list mirror only the latest array; an empty array leaves it
		// empty.
		this.ArtList.Clear ();
		setList (data_arts);
		this.isArtFinished = data.GetObject ("status").GetBoolean ("is_art_already_use");
	}
}

/// <summary>
/// Holds one art entry; strings default to empty and numbers to zero until setList fills them.
/// </summary>
public class ArtData
{
	private string artEffect = string.Empty;

	private string artId = string.Empty;

	private string artImg = string.Empty;

	private string artName = string.Empty;

	private string artRange = string.Empty;

	private long duration = 0;

	private bool isGuildAlreadyUsed = false;

	private long leadTime = 0;

	public string ArtEffect {
		get {
			return this.artEffect;
		}
		set {
			
			// Only the effect text passes through StringUtil.StripJsonMetaChars; the other strings
			// are stored as given.
			this.artEffect = StringUtil.StripJsonMetaChars (value);
		}
	}


	public string ArtId {
		get {
			return this.artId;
		}
		set {
			this.artId = value;
		}
	}


	public string ArtImg {
		get {
			return this.artImg;
		}
		set {
			this.artImg = value;
		}
	}


	public string ArtName {
		get {
			return this.artName;
		}
		set {
			this.artName = value;
		}
	}


	public string ArtRange {
		get {
			return this.artRange;
		}
		set {
			this.artRange = value;
		}
	}


	public long Duration {
		get {
			return this.duration;
		}
		set {
			this.duration = value;
		}
	}


	public bool IsGuildAlreadyUsed {
		get {
			return this.isGuildAlreadyUsed;
		}
		set {
			this.isGuildAlreadyUsed = value;
		}
	}


	public long LeadTime {
		get {
			return this.leadTime;
		}
		set {
			this.leadTime = value;
		}
	}

}
