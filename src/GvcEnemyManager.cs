/*
 * Runs the enemy side of a battle scene. InitEnemies reads placement and sound-effect JSON from
 * persistent storage, loads the "gvc_boss" asset bundle and, in the load callback, builds each
 * enemy slot from member data before setting IsLoadedEnemies. UntilEnemiesAppear hides enemies and
 * their UI, and EnemiesAppear brings them back through a coroutine that re-enables target buttons
 * at the end. Server deltas enter through ActionByDelta, which plays an enemy action and, after a
 * delay, calls AffectToEnemy, which then calls RefreshEnemiesStatus to sync HP, death and anger
 * from the context. The current target is whichever enemy has its TargetObject active, and the
 * selection methods clear every marker before activating one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Aries.FileManager;
using Boomlagoon.JSON;
using Gemini;
using UnityEngine.UI;

public class GvcEnemyManager : MonoBehaviour
{
	/// <summary>
	/// Placement file whose top-level keys match the common data's "enemy_rect". Each array entry
	/// is an object with "character", "target" and "status" sections, used by slot index.
	/// </summary>
	private const string ENEMY_PLACEMENT_JSON = "/unity_files/json/gvc_enemy_placement.json";
	/// <summary>
	/// Two-step lookup in initEnemy: this file maps a prefab name to a setting name, and the
	/// setting file maps that name to the object given to SetSeSetting. A missing key at either
	/// step is only logged.
	/// </summary>
	private const string ENEMY_SE_RELATIONSHIP_JSON = "/unity_files/json/gvc_enemy_se_relationship.json";
	private const string ENEMY_SE_SETTING_JSON = "/unity_files/json/gvc_enemy_se_setting.json";

	/// <summary>
	/// Constants for DeadEffectType, which InitEnemies fills from the common data's
	/// "enemy_dead_effect_type" string.
	/// </summary>
	public const string DEAD_EFFECT_TYPE_ESCAPE = "1";
	public const string DEAD_EFFECT_TYPE_DISAPPEAR = "2";

	public GvcMain MainClass;
	public GvcUIBtnObjects UIBtnObjects;
	/// <summary>
	/// Slot order matters: slot i takes member key "i+1" and placement entry i, and ActionByDelta
	/// maps uid n to slot n-1.
	/// </summary>
	public GvcEnemy[] Enemies;
	public GvcBossHpGage BossHpGage;
	public GameObject TargetSelectButtons;

	public string DeadEffectType;
	/// <summary>
	/// Set to false at the start of InitEnemies and true only at the end of the asynchronous bundle
	/// callback.
	/// </summary>
	public bool IsLoadedEnemies = false;

	/// <summary>
	/// Cached by InitEnemies before the bundle load so that initEnemy can read them inside the
	/// callback.
	/// </summary>
	private JSONObject seRelationshipJson;
	private JSONObject seSettingJson;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void AllEnemiesClear()
	{
		foreach( GvcEnemy enemy in Enemies )
		{
			enemy.Clear();
		}
	}

	/// <summary>
	/// Before the entrance, a boss is put through Appear(0) and every other enemy is deactivated.
	/// All target buttons are made non-interactable, the markers are hidden, and the right status
	/// panel and boss gauge info are hidden.
	/// </summary>
	public void UntilEnemiesAppear()
	{
		foreach( GvcEnemy enemy in Enemies )
		{
			// This is an exact type comparison, so a subclass of GvcEnemyBoss would take the else
			// branch.
			if( enemy.GetType() == typeof( GvcEnemyBoss ))
			{
				GvcEnemyBoss enemyBoss = ( GvcEnemyBoss )enemy;
				enemyBoss.Appear( 0 );
			}
			else
			{
				enemy.gameObject.SetActive( false );
			}
		}

		for( int i = 0; i < Enemies.Length; i++ )
		{
			Enemies[ i ].TargetSelectButton.interactable = false;
			Enemies[ i ].TargetObject.SetActive( false );
		}

		UIBtnObjects.RightStatusHide();

		this.BossHpGage.HideInfo();
		this.BossHpGage.DisableArtButtons();
	}

	/// <summary>
	/// The UI is revealed at once, and the enemies themselves are shown by the coroutine.
	/// </summary>
	public void EnemiesAppear()
	{
		UIBtnObjects.RightStatusShow();

		this.BossHpGage.ReleaseInfo();
		this.BossHpGage.EnableArtButtons();
		StartCoroutine( iEnemiesApper() );
	}

	/// <summary>
	/// Shows the bosses (using a 1 s Appear) and the living non-boss enemies, and picks a random
	/// target. It then waits 1 s, and if there is a serif it shows it and waits 4 s more. Target
	/// buttons therefore become clickable after 1 s or 5 s.
	/// </summary>
	private IEnumerator iEnemiesApper()
	{
		foreach( GvcEnemy enemy in Enemies )
		{
			if( enemy.GetType() == typeof( GvcEnemyBoss ))
			{
				GvcEnemyBoss enemyBoss = ( GvcEnemyBoss )enemy;
				enemyBoss.Appear( 1.0f );
			}
			else if( enemy.IsAlive )
			{
				enemy.gameObject.SetActive( true );
			}
		}
		this.selectTargetAtRandome();

		yield return new WaitForSeconds( 1.0f );

		if( UIBtnObjects.EnemySerif != string.Empty )
		{
			UIBtnObjects.MessageOpen( UIBtnObjects.EnemySerif );
			yield return new WaitForSeconds( 4.0f );
		}

		for( int i = 0; i < Enemies.Length; i++ )
		{
			Enemies[ i ].TargetSelectButton.interactable = true;
		}
	}

	/// <summary>
	/// Reads the whole file synchronously under the persistent data path after correcting directory
	/// separators. A missing file makes the StreamReader throw, which aborts InitEnemies.
	/// </summary>
	private JSONObject readJsonFile( string relativePath )
	{
		System.IO.StreamReader sr = new System.IO.StreamReader( FileManager.GetPersistentDataPath( StringUtil.CorrectDirectorySeparator( relativePath )));
		string str = sr.ReadToEnd();
		sr.Close();
		return JSONObject.Parse( str );
	}

	/// <summary>
	/// The order is: reset the loaded flags, clear all slots, cache the SE tables, read the
	/// placements and member data, and then build the slots asynchronously once the bundle loads.
	/// </summary>
	public void InitEnemies( Boomlagoon.JSON.JSONObject commonData, Boomlagoon.JSON.JSONObject contextData )
	{
		this.IsLoadedEnemies = false;
		this.BossHpGage.IsLoadedEnemyIcon = false;
		this.AllEnemiesClear();

		this.seRelationshipJson = this.readJsonFile( ENEMY_SE_RELATIONSHIP_JSON );
		this.seSettingJson = this.readJsonFile( ENEMY_SE_SETTING_JSON );

		string enemy_rect = commonData.GetString( "enemy_rect" );
		JSONArray placementList = this.readJsonFile( ENEMY_PLACEMENT_JSON ).GetArray( enemy_rect );

		JSONObject memberList = contextData.GetObject( "rhs" ).GetObject( "guild" ).GetObject( "member" );
		int memberNum = ( int )contextData.GetObject( "rhs" ).GetObject( "guild" ).GetObject( "member_num" ).GetNumber( "total" );

		// Building stops at whichever comes first: the end of the placements, the end of Enemies,
		// memberNum, or the first missing member key. For example, 5 placements, 4 slots and
		// memberNum 3 build slots 0 to 2 only.
		Gemini.AssetLoader.Instance.LoadBundle("gvc_boss", ( AssetBundle assetBundle ) =>
		{
			for( int i = 0; i < placementList.Length; i++ )
			{
				if( i >= Enemies.Length || i >= memberNum )
				{
					break;
				}

				JSONObject memberData = memberList.GetObject( ( i + 1 ).ToString() );
				if( memberData == null )
				{
					break;
				}

				initEnemy( Enemies[ i ], assetBundle, memberData, placementList[ i ].Obj );
			}

			this.BossHpGage.SetBossIcon( commonData.GetString( "enemy_icon_file" ) );
			this.BossHpGage.ResetArt();
			DeadEffectType = commonData.GetString( "enemy_dead_effect_type" );
			this.selectTargetAtRandome();

			// Unload(false) releases the bundle but keeps the objects already instantiated from
			// it.
			assetBundle.Unload( false );
			this.IsLoadedEnemies = true;
		} );
	}

	/// <summary>
	/// Instantiates the member's prefab as a child at the slot origin and positions the slot from
	/// "character". It applies the sort order to the prefab's canvases and starts standby, then
	/// lays out the target marker, button and status. Last, it attaches the SE settings,
	/// initializes the enemy and, for a boss, wires the anger callbacks.
	/// </summary>
	private void initEnemy( GvcEnemy enemy, AssetBundle assetBundle, JSONObject memberData, JSONObject placement )
	{
		string prefabName = memberData.GetObject( "enemy_data" ).GetString( "prefab_name" );
		GameObject prefabObject = (GameObject)assetBundle.LoadAsset( prefabName );
		if( prefabObject == null )
		{
			Debug.LogError( "Failed to get prefab : " + prefabName );
			// Returning here leaves the slot without a prefab, placement or Initialize call.
			return;
		}

		GameObject prefab = Instantiate( prefabObject ) as GameObject;
		enemy.gameObject.SetActive( true );

		enemy.EnemyAnimator = prefab.GetComponent<Animator>();
		prefab.transform.parent = enemy.gameObject.transform;
		prefab.transform.localPosition = Vector3.zero;

		JSONObject character = placement.GetObject( "character" );

		float posX = ( float )character.GetObject( "position" ).GetNumber( "x" );
		float posY = ( float )character.GetObject( "position" ).GetNumber( "y" );
		int sortingOrder = ( int )character.GetNumber( "order" );
		enemy.gameObject.transform.localPosition = new Vector3( posX, posY );
		Canvas[] canvasList = prefab.GetComponentsInChildren<Canvas>();
		foreach( Canvas canvas in canvasList )
		{
			canvas.sortingOrder = sortingOrder;
		}

		// "standby_speed" is optional and defaults to normal speed 1.0.
		float StandbySpeed = character.ContainsKey( "standby_speed" ) ? ( float )character.GetNumber( "standby_speed" ) : 1.0f;
		enemy.Standby( StandbySpeed );

		// -----------------------------------------------------------

		JSONObject target = placement.GetObject( "target" );

		// The target position is optional, and without it the marker sits at the slot origin.
		Vector3 targetPos = Vector3.zero;
		if( target.GetObject( "position" ) != null )
		{
			posX = ( float )target.GetObject( "position" ).GetNumber( "x" );
			posY = ( float )target.GetObject( "position" ).GetNumber( "y" );
			targetPos = new Vector3( posX, posY );
		}

		enemy.TargetObject.transform.localPosition = targetPos;

		float buttonWidth = ( float )target.GetObject( "button_rect" ).GetNumber( "width" );
		float buttonHeight = ( float )target.GetObject( "button_rect" ).GetNumber( "height" );
		enemy.TargetSelectButton.gameObject.SetActive( true );

		// The button is placed by the marker's world position, so this must follow the marker's
		// localPosition assignment above.
		targetPos = enemy.TargetObject.transform.position;
		enemy.TargetSelectButton.gameObject.transform.position = targetPos;

		RectTransform rectTransform = enemy.TargetSelectButton.gameObject.GetComponent<RectTransform>();
		rectTransform.sizeDelta = new Vector2( buttonWidth, buttonHeight );

		//-------------------------------------------------------------

		JSONObject status = placement.GetObject( "status" );

		posX = ( float )status.GetObject( "position" ).GetNumber( "x" );
		posY = ( float )status.GetObject( "position" ).GetNumber( "y" );

		enemy.EnemyStatus.gameObject.SetActive( true );
		enemy.EnemyStatus.gameObject.transform.localPosition = new Vector3( posX, posY );

		targetPos = enemy.TargetObject.transform.position;
		// The damage animator is placed 0.1 world units below the target marker.
		enemy.DamageAnimator.gameObject.transform.position = new Vector3( targetPos.x, targetPos.y - 0.1f );

		if( this.seRelationshipJson.ContainsKey( prefabName ) == false )
		{
			Debug.Log( "SE Relationship is missing: " + prefabName );
		}
		else
		{
			string settingName = this.seRelationshipJson.GetString( prefabName );
			if (this.seSettingJson.ContainsKey( settingName ) == false )
			{
				Debug.Log( "SE Setting is missing : " + settingName );
			}
			else
			{
				enemy.SetSeSetting( this.seSettingJson.GetObject( settingName ));
			}
		}

		enemy.Initialize( memberData );

		// The boss anger callbacks only toggle MainClass.IsAngerMode.
		if( enemy.GetType() == typeof( GvcEnemyBoss ))
		{
			GvcEnemyBoss enemyBoss = ( GvcEnemyBoss )enemy;
			enemyBoss.SetActionForAngerMode( ShiftToAngerMode, ReturnFromAngerMode );
		}
	}

	/// <summary>
	/// Hides every marker, then activates one chosen uniformly among living enemies. Range's upper
	/// bound is exclusive, so with 3 alive the index is 0 to 2. With none alive, no target remains.
	/// </summary>
	private void selectTargetAtRandome()
	{
		List<GvcEnemy> enemies = new List<GvcEnemy>();
		foreach( GvcEnemy enemy in Enemies )
		{
			if( enemy.IsAlive ) enemies.Add( enemy );
			enemy.TargetObject.gameObject.SetActive( false );
		}
		if( enemies.Count < 1 ) return;

		int random = UnityEngine.Random.Range( 0, enemies.Count );
		enemies[ random ].TargetObject.gameObject.SetActive( true );
	}

	/// <summary>
	/// Clears all markers first. If the clicked object has no GvcEnemy, no target remains.
	/// </summary>
	public void TargetSelectButtonClicked( GameObject enemyObject )
	{
		for( int i = 0; i < Enemies.Length; i++ )
		{
			Enemies[ i ].TargetObject.gameObject.SetActive( false );
		}

		GvcEnemy enemy = enemyObject.GetComponent<GvcEnemy>();
		if( enemy != null )
		{
			enemy.TargetObject.SetActive( true );
			Gemini.SoundManager.Instance.PlaySE( Gemini.SoundMapper.Solve( "SE_GVC_TARGET" ));
		}
	}

	/// <summary>
	/// Returns the Rank of the first enemy in array order whose marker is active, or 0 when there
	/// is none. RefreshEnemiesStatus treats 0 as having no target.
	/// </summary>
	public int GetEnemyRankOnTarget()
	{
		int rank = 0;
		foreach( GvcEnemy enemy in Enemies )
		{
			if( enemy.TargetObject.activeSelf )
			{
				rank = enemy.Rank;
				break;
			}
		}

		return rank;
	}

	/// <summary>
	/// In transition mode this only refreshes from the context. Otherwise only living, active
	/// enemies react. A strike-back is scheduled only when an enemy delta exists and no stage delta
	/// is pending.
	/// </summary>
	public void AffectToEnemy( JSONObject deltaData, bool doStrikeBack = false )
	{
		if( this.MainClass.IsTransitionMode )
		{
			this.RefreshEnemiesStatus( MainClass.Context );
			return;
		}

		foreach( GvcEnemy enemy in Enemies )
		{
			if( enemy.IsAlive == false ) continue;
			if( enemy.gameObject.activeSelf == false ) continue;

			enemy.Reaction( deltaData );
		}

		this.RefreshEnemiesStatus( MainClass.Context );

		if( doStrikeBack && this.MainClass.AllData.DeltaDataOfEnemy != null && this.MainClass.AllData.DeltaDataOfStage == null )
		{
			StartCoroutine( this.enemyStrikeBack( 2.0f ) );
		}
	}

	/// <summary>
	/// Waits a fixed 2 s before replaying the stored enemy delta through ActionByDelta.
	/// </summary>
	private IEnumerator enemyStrikeBack( float waitSeconds )
	{
		yield return new WaitForSeconds( 2.0f );

		this.ActionByDelta( MainClass.AllData.DeltaDataOfEnemy );
	}

	/// <summary>
	/// For each member up to memberNum, an enemy with 0 HP that is not mid-action is put through
	/// Dead. Otherwise the enemy's anger is synced with "is_angry". A pending stage delta triggers
	/// the stage transition and skips retargeting.
	/// </summary>
	public void RefreshEnemiesStatus( JSONObject contextData )
	{
		if( this.MainClass.IsTransitionMode )
		{
			return;
		}

		JSONObject memberList = contextData.GetObject( "rhs" ).GetObject( "guild" ).GetObject( "member" );
		int memberNum = ( int )contextData.GetObject( "rhs" ).GetObject( "guild" ).GetObject( "member_num" ).GetNumber( "total" );

		for( int i = 0; i < memberNum; i++ )
		{
			GvcEnemy enemy = Enemies[ i ];
			JSONObject memberData = memberList.GetObject( ( i + 1 ).ToString() );
			enemy.Refresh( memberData );

			if( enemy.CurrentHp == 0 && enemy.IsPlayAction == false )
			{
				enemy.Dead();
			}
			else
			{
				bool is_angry = memberData.GetBoolean( "is_angry" );
				if( is_angry && enemy.IsAnger == false )
				{
					enemy.Anger( 2.5f );

					// The anger announcement is skipped while the loading background is showing.
					if( MainClass.LoadingBg.activeSelf == false )
					{
						this.UIBtnObjects.MessageOpen( enemy.Name + "が本気になった！", 0 );
					}
				}

				if( is_angry == false && enemy.IsAnger )
				{
					enemy.AngerCools();
				}
			}
		}

		// Transits to next stage
		if( this.MainClass.AllData.DeltaDataOfStage != null )
		{
			this.MainClass.TransitionNextStage( 3.0f );
			return;
		}

		// Retargeting happens only when no target remains, the right wrapper is visible and the
		// enemies have appeared.
		if( GetEnemyRankOnTarget() == 0 && MainClass.RightWrapper.activeSelf && MainClass.IsEnemyAppeared )
		{
			selectTargetAtRandome();
		}
	}

	public void ShiftToAngerMode()
	{
		this.MainClass.IsAngerMode = true;
	}

	public void ReturnFromAngerMode()
	{
		this.MainClass.IsAngerMode = false;
	}

	/// <summary>
	/// Ignores deltas unless "guild_data_id" is "0" and "uid" parses to 1 through Enemies.Length (a
	/// failed parse gives 0), and the enemy is alive and active. For example, uid "3" acts on
	/// Enemies[2].
	/// </summary>
	public void ActionByDelta( JSONObject deltaData )
	{
		if( this.MainClass.IsTransitionMode )
		{
			this.RefreshEnemiesStatus( MainClass.Context );
			return;
		}

		if( deltaData == null ) return;

		int uid = 0 ;
		string guildDataId = deltaData.GetString( "guild_data_id" );

		if( guildDataId != "0" ) return;

		Debug.Log( deltaData.ToString() );
		string strUid = deltaData.GetString( "uid" );
		int.TryParse( strUid, out uid );
		if( uid == 0 || uid > Enemies.Length ) return;

		GvcEnemy enemy = Enemies[ uid - 1 ];
		if( enemy.IsAlive == false ) return;
		if( enemy.gameObject.activeSelf == false ) return;

		string action_type = deltaData.GetString( "action_type" );
		// In penalty mode only action type "4" is played.
		if( MainClass.IsPenaltyMode && action_type != "4" )
		{
			return;
		}

		// The default is a 2 s delay, and a skill uses the delay returned by Skill. Unknown action
		// types play nothing but still schedule the follow-up.
		float waitSeconds = 2.0f;
		switch( action_type )
		{
		case "1":
			// 攻撃
			enemy.Attack();
			break;

		case "5":
			// 特技
			waitSeconds = enemy.Skill( deltaData );
			break;

		case "4":
			// 必殺技
			if( enemy.IsAlive )
			{
				GvcEnemyBoss enemyBoss = ( GvcEnemyBoss )enemy;
				enemyBoss.Art();
			}
			break;

		case "3":
			// 通常防御
			enemy.Recovery();
			break;
		}

		StartCoroutine( this.iActionByDelta( deltaData, waitSeconds ) );
	}

	/// <summary>
	/// After the delay, each lhs soldier's action splitter plays this delta. The enemies then react
	/// without a strike-back, and 0.5 s later the delta's message is shown if it has one.
	/// </summary>
	private IEnumerator iActionByDelta( JSONObject deltaData, float waitSeconds )
	{
		yield return new WaitForSeconds( waitSeconds );

		foreach( GameObject soldier in MainClass.lhsList )
		{
			GvcActionSpliter actionSpliter = soldier.GetComponentInChildren<GvcActionSpliter>();
			if( actionSpliter != null )
			{
				actionSpliter.MyPlayList( deltaData );
				actionSpliter.PlaySelect();
			}
		}

		AffectToEnemy( deltaData );

		yield return new WaitForSeconds( 0.5f );
		string message = deltaData.GetString( "message" );
		if( message != null ) this.UIBtnObjects.MessageOpen( message );
	}
}
