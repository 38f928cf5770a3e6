/*
 * Drives one battle participant in a solo battle, either an ally unit on the "lhs" side or an
 * enemy or boss on the "rhs" side. It reads shared battle state and per-action deltas from a JSON
 * holder and updates HP and SP labels, HP bars, turn counters, cut-ins and animations. Each
 * incoming delta is claimed by exactly one spliter, which copies it to every spliter so each can
 * work out its own hit, buff, debuff or heal flags. The claiming spliter then plays its action
 * after a cut-in delay, and the others react through PlaySelect. MainClass.IsAnimation is set when
 * an action starts and cleared by afterCare once an ally settles into idle or knock-out, and
 * RefreshData only redraws stats while it is false.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class SoloActionSpliter : MonoBehaviour {
	
	public AttackParam AttackInfo;
	public GameObject Status;
	public EffectList EfList;
	public GameObject Manager;
	
	/// <summary>
	/// Animator on this same object; it plays knock_out, idle, attack, skill and damage states by
	/// name.
	/// </summary>
	protected Animator MyAnimation;
	
	/// <summary>
	/// Whole battle snapshot taken from MainClass.Context and refreshed at the start of each state
	/// method, so it is never older than the last MyState, enemyState or dead-or-alive check.
	/// </summary>
	protected JSONObject currentContext;
	/// <summary>
	/// Delta of the action being played. addDelta pushes it into every spliter, so all participants
	/// see the same object.
	/// </summary>
	protected JSONObject currentDelta;
	
	protected SoloJsonHolder jsonHolder;
	/// <summary>
	/// This object's name. Ally members are looked up by it, and enemies encode their member index
	/// as the character after the twelve-letter "EnemyWrapper" prefix.
	/// </summary>
	protected string myUID;
	
	protected SoloMain MainClass;
	
	protected int myHP;
	protected int maxHP;
	protected int mySP;
	protected int maxSP;
	protected string attackSide;
	
	/// <summary>
	/// Spliter lists built once from MainClass's user lists and then reused; later changes to those
	/// lists are not picked up unless SoloActionSpliterSet runs again.
	/// </summary>
	protected List<SoloActionSpliter> lhsActionSpliter;
	protected List<SoloActionSpliter> rhsActionSpliter;
	
	protected CutinReceiver cutinR;
	
	/// <summary>
	/// Tracks whether the death animation has already played, so each death or revival transition
	/// fires only once.
	/// </summary>
	protected bool isDead;
	
	protected GameObject castlePac;
	protected CastleActionSpliter _CastleActionSpliter;
	
	/// <summary>
	/// Slot number appended to "l_side_damage_" or "r_side_damage_" to find this unit's damage
	/// popup.
	/// </summary>
	protected int position;
	
	protected GameObject damageScore;
	protected Animator damageAnimation;
	
	private GameObject hpBar;
	private GameObject hpEnemyBar;
	private ActionSpliter[] lhsSpliter;
	private ActionSpliter[] rhsSpliter;
	
	private string message;
	
	protected string enemy_name = string.Empty;
	private string playerName = string.Empty;
	
	private GameObject comboCutin;
	
	/// <summary>
	/// Damage from the latest matching attacked_user_list entry, shown in the damage popup by
	/// PlaySelect.
	/// </summary>
	private int attackDamage;
	
	/// <summary>
	/// Set by the win and lose coroutines after their delay; once set, RefreshData replays the
	/// ending instead of processing deltas.
	/// </summary>
	protected bool lose_flag;
	protected bool win_flag;
	
	private SoloBtnReceiver uiManager;
	
	/// <summary>
	/// Turn-counter markers found by the names rhs_1_count to rhs_5_count and indexed by enemy
	/// number minus one.
	/// </summary>
	private GameObject[] turnCountObject = new GameObject[5];
	
	/// <summary>
	/// Digit sprites for the combo counter, indexed by digit value 0 to 9 in cutinImagePathSend.
	/// </summary>
	private Sprite[] combo_counts;

	protected SoloAttackEffectPlayer effectPlayer;

	/// <summary>
	/// Lets Initialize be called early by other code and then skipped when Start calls it again.
	/// </summary>
	private bool hasBeenInitialized = false;
	
	public JSONObject CurrentContext
	{
		get
		{
			return currentContext;
		}
		set
		{
			currentContext = value;
		}
	}
	
	/// <summary>
	/// Written by whichever spliter claims a delta in addDelta, and read by MyPlayList, actionExe
	/// and popupMessage.
	/// </summary>
	public JSONObject CurrentDelta
	{
		get
		{
			return currentDelta;
		}
		set
		{
			currentDelta = value;
		}
	}
	
	/// <summary>
	/// Expected to be "lhs" or "rhs"; every branch in this class compares against those two
	/// literals, so any other value skips most behaviour.
	/// </summary>
	public string AttackSide
	{
		get
		{
			return attackSide;
		}
		set
		{
			attackSide = value;
		}
	}
	
	public int Position
	{
		get
		{
			return position;
		}
		set
		{
			position = value;
		}
	}
	
	/// <summary>
	/// The order matters: lookups must exist before the HP bar is found, and state must be read
	/// from the context before the dead-or-alive check can use myHP.
	/// </summary>
	private void Start () {
		Initialize();
		initOptional ();
		MyState ();
		deadOrAlive ();
		lose_flag = win_flag = false;

	}

	public void Initialize()
	{
		if (hasBeenInitialized)
		{
			return;
		}

		// Each scene object below is found by name, so the scene must contain GameManager,
		// JsonDataHolder, cutin_wrapper, combo_cutin_wrapper and UIManager.
		myUID = this.name;
		Manager = GameObject.Find ("GameManager").gameObject;
		jsonHolder = GameObject.Find ("JsonDataHolder").GetComponent <SoloJsonHolder> ();
		
		AttackInfo = new AttackParam ();
		EfList = new EffectList ();
		MainClass = GameObject.Find ("GameManager").GetComponent<SoloMain> ();
		MyAnimation = GetComponent<Animator> ();
		cutinR = GameObject.Find ("cutin_wrapper").GetComponent<CutinReceiver>();
		comboCutin = GameObject.Find("combo_cutin_wrapper");
		uiManager = GameObject.Find("UIManager").GetComponent<SoloBtnReceiver>();
		
		for (int i = 0; i < turnCountObject.Length; i++) {
			// Missing markers come back as null entries, which later code tests before use.
			turnCountObject[i] = GameObject.Find("rhs_" + (i + 1) + "_count");
		}

		hasBeenInitialized = true;
	}
	
	protected void initOptional()
	{
		// Walks the fixed child path HP/HPbarPosition/hp_bar; it throws if any step is absent.
		hpBar = this.gameObject.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").gameObject;
		
	}
	
	private void Update () {
	}
	
	/// <summary>
	/// Battle status 1 starts the lose sequence and 2 starts the win sequence; any other value
	/// starts nothing.
	/// </summary>
	private int checkBattleStatus()
	{
		int battle_status = jsonHolder.getBattleStatus;
		if(battle_status == 1)
		{
			// The coroutine is started by its string name, so renaming loseAction or winAction
			// silently breaks this call.
			StartCoroutine("loseAction");
			return 0;
		}
		else if(battle_status == 2)
		{
			StartCoroutine("winAction");
			return -1;
		}
		return -1;
	}
	
	private IEnumerator winAction(){
		
		// The three-second wait lets the last hit's animation finish before the win box appears.
		yield return new WaitForSeconds(3.0f);
		MainClass.winHako.SetActive(true);
		win_flag = true;
	}
	
	private IEnumerator loseAction(){
		
		yield return new WaitForSeconds(3.0f);
		MyAnimation.Play("knock_out");
		lose_flag = true;
	}
	
	/// <summary>
	/// With true, only stats and the death state are re-read and no delta is touched; with false, a
	/// pending delta is processed first, and stats are redrawn only when no action animation is
	/// running.
	/// </summary>
	public void RefreshData(bool checkDeadOrAliveOnly)
	{
		if (checkDeadOrAliveOnly)
		{
			MyState();
			if (attackSide == "lhs")
			{
				deadOrAlive();
			}
			else
			{
				rhsDeadOrAlive();
			}
			return;
		}
		// Only ally spliters check the battle outcome, so the win or lose sequence is not started
		// by every enemy as well.
		if((attackSide == "lhs")){
			if (win_flag)
			{
				StartCoroutine("winAction");
				return;
			}
			else if(lose_flag){
				StartCoroutine("loseAction");
				return;
			}
			checkBattleStatus();
		}
		// A pending delta wins; with none, the boss alone checks whether the context reports a win
		// and plays its death if it has not already.
		if(jsonHolder.DeltaData != null){
			deltaAnalyze();
		} else {
			if(this.name.Equals("BossWrapper")){
				if(jsonHolder.ContextData != null){
					if(jsonHolder.ContextData.GetBoolean("is_win")){
						if(!isDead){
							MyAnimation.Play("boss_death");
							if(GameObject.Find("Boss_effect") != null){
								GameObject.Find("Boss_effect").SetActive(false);
							}
						}
					}
				}
			}
		}
		// Redrawing during an action would change HP bars before the hit lands, so stats wait
		// until the animation flag clears.
		if(!MainClass.IsAnimation){
			if(attackSide == null){
				return;
			} else {
				MyState();
			}
		}
	}
	
	/// <summary>
	/// Refreshes an enemy or boss from the rhs guild members, where the boss is member "1" and each
	/// enemy is the member numbered by its name's digit.
	/// </summary>
	public virtual void enemyState(){
		currentContext = MainClass.Context;
		JSONObject rhs_member = currentContext.GetObject ("rhs").GetObject ("guild").GetObject ("member");
		hpEnemyBar = this.gameObject.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").gameObject;
		if(myUID == "BossWrapper"){
			
			JSONObject boss_data = rhs_member.GetObject("1");
			
			string remainTurn = boss_data.GetObject("solo_user_data").GetNumber("remaining_turn").ToString();
			GameObject count_object = GameObject.Find("count_1");
			if(count_object != null){
				GameObject.Find("count_1").GetComponent<UILabel>().text = remainTurn;
			}
			
			if(maxHP == 0)
			{
				maxHP = (int)boss_data.GetObject("solo_user_data").GetNumber("hp_max");
			}
			
			// The bar is rescaled only when HP changes. The boss bar spans 3.3 units at full HP,
			// so 500 of 1000 HP gives a width of 0.5 * 3.3 = 1.65.
			if(myHP != (int)boss_data.GetObject("solo_user_data").GetNumber("hp")){
				myHP = (int)boss_data.GetObject("solo_user_data").GetNumber("hp");
				float hpPer = (float)((float)myHP / (float)maxHP);
				hpEnemyBar.transform.localScale = new Vector2((float)(hpPer * 3.3), 1.0f);
				
			}
			
			
			enemy_name = boss_data.GetObject("user_data").GetString("name");
				
				((UILabel)Status.transform.FindChild ("enemy_name").GetComponent<UILabel>()).text = enemy_name;
			if(turnCountObject[0]){

			// Keeps the marker's x and moves its y to just above the boss HP bar, 0.05 higher.
			turnCountObject[0].transform.position = Vector3.right * turnCountObject[0].transform.position.x + Vector3.up * (hpEnemyBar.gameObject.transform.position.y + 0.05f) ;
			}
			if(myHP == 0 && isDead == false)
			{
				isDead = true;
			}

		}
		else {

			if(myUID.StartsWith("EnemyWrapper")){
				
				// "EnemyWrapper" has twelve characters, so index 12 is the first character after
				// it; for "EnemyWrapper3" this is '3'. Only one character is read, so only indices
				// 1 to 9 can be addressed.
				char enemy_index = myUID[12];
				
				JSONObject enemy_data = rhs_member.GetObject(
				    enemy_index.ToString()
				);
				
				string remainTurn = enemy_data.GetObject("solo_user_data").GetNumber("remaining_turn").ToString();
				GameObject count_object = GameObject.Find("count_" + enemy_index );
				
				if(count_object != null){
					count_object.GetComponent<UILabel>().text = remainTurn;
				}
				
				if(maxHP == 0)
				{
					maxHP = (int)enemy_data.GetObject("solo_user_data").GetNumber("hp_max");
				}
				enemy_name = enemy_data.GetObject("user_data").GetString("name");
				
				((UILabel)Status.transform.FindChild ("enemy_name").GetComponent<UILabel>()).text = enemy_name;
				int index;
				if(int.TryParse(enemy_index.ToString(), out index))
				{
					// The marker is moved only if the digit maps into the five-entry array and the
					// marker was found.
					if(index - 1 >= 0 && index - 1 < turnCountObject.Length && (bool)turnCountObject[index - 1])
					{
						turnCountObject[index - 1].transform.position = Vector3.right * turnCountObject[index - 1].transform.position.x + Vector3.up * (hpEnemyBar.gameObject.transform.position.y + 0.03f) ;
					}
				}
				if(myHP != (int)enemy_data.GetObject("solo_user_data").GetNumber("hp")){
					myHP = (int)enemy_data.GetObject("solo_user_data").GetNumber("hp");
					float hpPer2 = (float)((float)myHP / (float)maxHP);
					// Enemy bars scale to at most 1 unit wide, unlike the boss bar's 3.3.
					hpEnemyBar.transform.localScale = new Vector2((float)(hpPer2), 1.0f);
				}
			}
		}
	}

	
	/// <summary>
	/// For allies, reads this member's solo_user_data from the context and updates the name, HP and
	/// SP labels, the HP bar and the death or revival animation; rhs units are handed to
	/// enemyState.
	/// </summary>
	public virtual void MyState(){
		currentContext = MainClass.Context;
		if(attackSide == "rhs"){
			enemyState();
			return;
		}
		JSONObject lhs_member = currentContext.GetObject (attackSide).GetObject("guild").GetObject ("member");
		
		JSONObject personal = lhs_member.GetObject(myUID);
		
		// A member missing from the context leaves every displayed value as it was.
		if(personal == null){
			return;
		}

		if(playerName == string.Empty)
		{
			playerName = personal.GetObject("user_data").GetString("name");
			((UILabel)Status.transform.FindChild ("p_name").GetComponent<UILabel>()).text = playerName;
		}
		
		if(maxHP == 0)
		{
			maxHP = (int)personal.GetObject("solo_user_data").GetNumber("hp_max");
		}
		if(maxSP == 0)
		{
			// SP has no maximum in the data, so 100 is used.
			maxSP = 100;
		}
		// Refreshes on any HP or max-HP change, and also whenever HP is 0, so a zero reading is
		// never skipped because it equals the initial value.
		if(myHP == 0 || myHP != (int)personal.GetObject("solo_user_data").GetNumber("hp") || maxHP != (int)personal.GetObject("solo_user_data").GetNumber("hp_max")){
			myHP = (int)personal.GetObject("solo_user_data").GetNumber("hp");
			maxHP = (int)personal.GetObject("solo_user_data").GetNumber("hp_max");
			float percentConsider = (float)((int)myHP / (float)maxHP);
			// Over-max HP is capped: 1200 of 1000 gives 1.2, which is clamped to 1 so the bar
			// never overflows.
			if(percentConsider > 1) percentConsider = 1;
			((UILabel)Status.transform.FindChild ("status_hp").GetComponent<UILabel>()).text = myHP.ToString();
			if(hpBar != null)
			{
				hpBar.transform.localScale = new Vector2(percentConsider, 1.0f);
			}
		}
		if(mySP != (int)personal.GetObject("solo_user_data").GetNumber("solo_sp")){
			mySP = (int)personal.GetObject("solo_user_data").GetNumber("solo_sp");
			((UILabel)Status.transform.FindChild ("status_sp").GetComponent<UILabel>()).text = mySP.ToString();
		}
		uiManager.SetMaxHP();
		// Only transitions animate: a newly zero HP plays knock_out, and HP rising above zero
		// again plays idle.
		if(myHP == 0 && isDead == false)
		{
			isDead = true;
			MyAnimation.Play("knock_out");
		}
			else if(myHP > 0 && isDead == true)
			{
				isDead = false;
				MyAnimation.Play("idle");
			}
	}
	
	/// <summary>
	/// Must run before PlaySelect shows a hit, because PlaySelect uses damageScore and
	/// damageAnimation without checking them; any side other than lhs or rhs leaves them unset.
	/// </summary>
	public void DamageObjectSet()
	{
		if (attackSide == "lhs")
		{
			damageScore = GameObject.Find ("l_side_damage_" + position.ToString ());
			damageAnimation = damageScore.GetComponent<Animator> ();
		}
		else if (attackSide == "rhs")
		{
			damageScore = GameObject.Find ("r_side_damage_" + position.ToString ());
			damageAnimation = damageScore.GetComponent<Animator> ();
		}
	}
	
	public void SoloActionSpliterSet()
	{
		List<GameObject> LhsUserList = MainClass.LhsUserList;
		List<GameObject> RhsUserList = MainClass.RhsUserList;
		lhsActionSpliter = new List<SoloActionSpliter>();
		rhsActionSpliter = new List<SoloActionSpliter> ();
		
		for(int i = 0; i < LhsUserList.Count; ++i){
			lhsActionSpliter.Add(LhsUserList[i].GetComponent<SoloActionSpliter>());
		}
		
		for(int i = 0; i < RhsUserList.Count; ++i){
			rhsActionSpliter.Add(RhsUserList[i].GetComponent<SoloActionSpliter>());
		}
	}
	
	/// <summary>
	/// After the acting unit finishes, every other ally and every enemy plays its reaction. The
	/// actor is skipped by name, because its own reaction comes from its direct PlaySelect call.
	/// </summary>
	public void EndFirstAction()
	{
		List<GameObject> LhsUserList = MainClass.LhsUserList;
		List<GameObject> RhsUserList = MainClass.RhsUserList;
		
		Debug.Log("skill_out");
		
		if(lhsActionSpliter == null || rhsActionSpliter == null){
			SoloActionSpliterSet();
		}
		
		for(int i = 0; i < LhsUserList.Count; ++i){
			// Bounds the index by the cached list, which may be shorter than MainClass's live
			// list.
			if(i + 1 <= lhsActionSpliter.Count) {

				if(lhsActionSpliter[i].name != myUID){

					lhsActionSpliter[i].PlaySelect();

				}
			}
		}
		
		for(int i = 0; i < RhsUserList.Count; ++i){
			if(i + 1 <= rhsActionSpliter.Count) {
				rhsActionSpliter[i].PlaySelect();
			}
		}
	}
	
	
	/// <summary>
	/// Plays at most one reaction per call, in the priority hit, debuff, buff, heal. Each flag is
	/// cleared once used, so a repeated call falls through to the next flag or to the idle or death
	/// check.
	/// </summary>
	public void PlaySelect()
	{
		MyState ();
		if (attackSide == "lhs")
		{
			if(EfList.IsAttacked) {

				Debug.Log("attack_play");
				MyAnimation.Play("knock_back");
				Debug.Log(damageAnimation);
				damageAnimation.Play("damage_jump");
				damageScore.transform.FindChild("damage_score").GetComponent<UnityEngine.UI.Text>().text = attackDamage.ToString();
				EfList.IsAttacked = false;

				Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_SKILL_02"));

			} else if (EfList.IsDebuffed){
				Debug.Log("debuff_play");
				MyAnimation.Play("status_down");
				EfList.IsDebuffed = false;

				Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_SKILL_04"));

			} else if (EfList.IsBuffed){
				Debug.Log("buff_play");
				MyAnimation.Play("status_up");
				EfList.IsBuffed = false;

				Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_SKILL_03"));
			} else if (EfList.IsRecovered){
				Debug.Log("recover_play");
				MyAnimation.Play("healing");
				EfList.IsRecovered = false;
				// A heal also moves the holder on to its next delta.
				jsonHolder.spliceDelta();

				Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_SKILL_01"));
			} else {
				// With nothing to show, the death check ends in afterCare, which clears the
				// animation flag.
				deadOrAlive();
			}
		}
		else
		{

			if(EfList.IsAttacked) {
				Debug.Log("attack_play rhs");
				if(myUID != "BossWrapper"){
					enemyAttacked(myUID, EfList.IsKill);
				} else {
					BossAttacked(EfList.IsKill);
				}
				Debug.Log(damageAnimation);
				damageAnimation.Play("damage_jump");
				damageScore.transform.FindChild("damage_score").GetComponent<UnityEngine.UI.Text>().text = attackDamage.ToString();
				// IsKill is cleared together with IsAttacked so a later hit does not inherit a
				// kill.
				EfList.IsKill = false;
				EfList.IsAttacked = false;

				Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_SKILL_02"));
			} else {
				rhsDeadOrAlive();
			}
		}
	}
	
	/// <summary>
	/// Decides whether this spliter owns the pending delta. If it does, it shares the delta with
	/// every spliter, clears it from the holder and starts its own action after a delay sized to
	/// the cut-in.
	/// </summary>
	protected void deltaAnalyze()
	{
		this.myUID = this.name.ToString();
		Debug.Log(this.myUID);
		
		float targetActionTime = 0.0f;
		
		if(jsonHolder.DeltaData == null){
			return;
		}
		
		// An ally owns a delta only when the delta's uid equals its own name.
		if(myUID != jsonHolder.DeltaData.GetString("uid").ToString() && attackSide == "lhs")
		{
			return;
		}
		
		// ログイン中のユーザーに対する敵の場合
		if(attackSide == "rhs" && jsonHolder.DeltaData.GetString ("guild_data_id").ToString () == "1") {
			return;
		}
		
		if(attackSide == "rhs"){
			// Bossオブジェクトの場合
			if(myUID == "BossWrapper" && jsonHolder.DeltaData.GetString("uid").ToString() != "1"){
				return;
			// Bossオブジェクトでない場合
			} else if (myUID != "BossWrapper" && ("EnemyWrapper" + jsonHolder.DeltaData.GetString("uid").ToString()) != myUID){
				return;
			}
		}
		
		
		
		addDelta ();
		
		// Cleared right after distribution so later RefreshData calls on other spliters find
		// nothing left to claim.
		jsonHolder.DeltaData = null;
		

		if(currentDelta.GetString ("guild_data_id") == "1") {
			JSONArray cutinChain = CurrentDelta.GetArray("cutin_chain");
			
			if(cutinChain != null){
				// Each cut-in gets a row (top, middle, bottom), and longer chains delay the action
				// more: 1 entry waits 1.05 s, 2 wait 1.2 s and 3 wait 1.35 s. An empty chain, or
				// one longer than 3, starts at once with no cut-in.
				switch(cutinChain.Length)
				{
					case 0:
						targetActionTime = 0.0f;
						break;
					case 1:
						cutinImagePathSend(cutinChain[0].Obj.GetString("skill_cutin"), "top", cutinChain[0].Obj.GetString("name"), cutinChain[0].Obj.GetString("combo_count"));
						targetActionTime = 1.05f;
						comboCutin.GetComponent<Animator>().Play("solo_cutin_slide_1");
						break;
					case 2:
						cutinImagePathSend(cutinChain[0].Obj.GetString("skill_cutin"), "top", cutinChain[0].Obj.GetString("name"), cutinChain[0].Obj.GetString("combo_count"));
						cutinImagePathSend(cutinChain[1].Obj.GetString("skill_cutin"), "middle", cutinChain[1].Obj.GetString("name"), cutinChain[1].Obj.GetString("combo_count"));
						targetActionTime = 1.2f;
						comboCutin.GetComponent<Animator>().Play("solo_cutin_slide_2");
						break;
					case 3:
						cutinImagePathSend(cutinChain[0].Obj.GetString("skill_cutin"), "top", cutinChain[0].Obj.GetString("name"), cutinChain[0].Obj.GetString("combo_count"));
						cutinImagePathSend(cutinChain[1].Obj.GetString("skill_cutin"), "middle", cutinChain[1].Obj.GetString("name"), cutinChain[1].Obj.GetString("combo_count"));
						cutinImagePathSend(cutinChain[2].Obj.GetString("skill_cutin"), "bottom", cutinChain[2].Obj.GetString("name"), cutinChain[2].Obj.GetString("combo_count"));
						targetActionTime = 1.35f;
						comboCutin.GetComponent<Animator>().Play("solo_cutin_slide_3");
						break;
					default:
						targetActionTime = 0.0f;
						break;
				}
			} else if(currentDelta.GetString("action_type") == "5"){
					targetActionTime = 0.0f;

			} else {
					targetActionTime = 0.0f;
			}
		} else {
			targetActionTime = 0.0f;
		}
		
		StartCoroutine(actionExe(targetActionTime));
	}
	
	protected virtual IEnumerator callSpliceDelta(float time)
	{
		yield return new WaitForSeconds(time);
		jsonHolder.spliceDelta();
	}
	
	/// <summary>
	/// Allies wait out the cut-in and then branch on action_type: 1 is a normal attack, 3 goes
	/// straight to reactions, 5 is a skill and 7 is a heal. Enemies raise the animation flag before
	/// waiting, then attack.
	/// </summary>
	protected virtual IEnumerator actionExe(float time){
		if (attackSide == "lhs")
		{
			yield return new WaitForSeconds(time);
			if(currentDelta.GetString("action_type") == "1"){
				MainClass.IsAnimation = true;
				MainClass.EnableSecondAnimation = false;
				// The effect player is found on first use and then kept.
				if(effectPlayer == null)
				{
					effectPlayer = GameObject.Find(myUID).GetComponent<SoloAttackEffectPlayer>();
				}
				// attack_effect values 1, 2 and 3 select slash, blow and arrow; any other value
				// keeps the previous effect.
				if(currentDelta.GetString("attack_effect") == "1"){
					Debug.Log(name);
					effectPlayer.ef_val = "slash";
				}
				else if(currentDelta.GetString("attack_effect") == "2"){
					effectPlayer.ef_val = "blow";
				}
				else if(currentDelta.GetString("attack_effect") == "3"){
					effectPlayer.ef_val = "arrow";
				}
				
				StartCoroutine(analyzeAttackDelta());
			} else if(currentDelta.GetString("action_type") == "3"){
				MainClass.IsAnimation = true;
				MainClass.EnableSecondAnimation = false;
				EndFirstAction();
				PlaySelect();
			} else if(currentDelta.GetString("action_type") == "5"){
				MainClass.IsAnimation = true;
				MainClass.EnableSecondAnimation = false;
				// Only the logged-in player's own unit takes the solo-skill path, which triggers
				// reactions at once; other members play a skill animation without a cut-in.
				if(myUID == MainClass.PlayerID.ToString())
				{
					analyzeSoloSkillDelta();
				} else {
					analyzeSkillDelta();	
				}
			} else if(currentDelta.GetString("action_type") == "7"){
				Debug.Log("recover_play");
				MyAnimation.Play("healing");
				EfList.IsRecovered = false;
				jsonHolder.spliceDelta();
			}
		}
		else if (attackSide == "rhs")
		{
			MainClass.IsAnimation = true;
			MainClass.EnableSecondAnimation = false;
			yield return new WaitForSeconds(time);
			if(currentDelta.GetString ("uid") == "1"){
				if(myUID == "BossWrapper"){
					BossAttacks();
				}
			} else if(("EnemyWrapper" + currentDelta.GetString ("uid")) == myUID){
				enemyAttacks(myUID);
			}
		}
	}
	
	/// <summary>
	/// Hands the holder's delta to every ally and enemy spliter and has each one rebuild its effect
	/// flags from it, so the reactions are ready before the owner's action plays.
	/// </summary>
	protected virtual void addDelta(){
		List<GameObject> LhsUserList = MainClass.LhsUserList;
		List<GameObject> RhsUserList = MainClass.RhsUserList;
		Debug.Log(jsonHolder.DeltaData);
		if(lhsActionSpliter == null || rhsActionSpliter == null){
			SoloActionSpliterSet();
		}
		
		for(int i = 0; i < LhsUserList.Count; ++i){
			if(i + 1 <= lhsActionSpliter.Count) {
				lhsActionSpliter[i].CurrentDelta = jsonHolder.DeltaData;
				SoloActionSpliter tmp = lhsActionSpliter[i];
				tmp.MyPlayList();
			}
		}
		
		for(int i = 0; i < RhsUserList.Count; ++i){
			if(i + 1 <= rhsActionSpliter.Count) {

				SoloActionSpliter tmp = rhsActionSpliter[i];
				tmp.CurrentDelta = jsonHolder.DeltaData;
				
				if(jsonHolder.DeltaData == null){
					Debug.Log("cant:"+tmp.name);
				}
				tmp.MyPlayList();
				
			}
		}
	}
	/// <summary>
	/// Plays an enemy's hit or death. A kill also sets the animator's is_kill flag and hides the HP
	/// bar, the turn marker and the status panel.
	/// </summary>
	private void enemyAttacked(string enemy_id, bool kill_flag){
		char enemy_index = enemy_id[12];
		if(kill_flag){
			this.GetComponent<Animator>().Play("enemy_death");
			this.GetComponent<Animator>().SetBool("is_kill", true);
			this.gameObject.transform.FindChild("HP").gameObject.SetActive(false);
			GameObject count = GameObject.Find("rhs_" + enemy_index + "_count");
			if(count != null)
			{
				count.SetActive(false);
			}
			isDead = true;
			Status.SetActive (false);

		} else {
			this.GetComponent<Animator>().Play("enemy_damaged");
		}
	}
	
	private void enemyAttacks(string enemy_id){
		char enemy_index = enemy_id[12];
		
		uiManager.disableButtons();
		GameObject.Find(enemy_id).GetComponent<Animator>().Play("Base Layer.enemy_attack");
		// The popup waits three seconds so the action message shows after the attack animation.
		StartCoroutine(popupMessage(3.0f));
		
	}
	private void BossAttacked(bool kill_flag){
		if(kill_flag){

			this.GetComponent<Animator> ().Play ("boss_death");
			if (GameObject.Find ("Boss_effect") != null) {
				GameObject.Find ("Boss_effect").SetActive(false);
			}
			// Lets the PlayNextAnimation component on this object know the boss is dead, then
			// offers the skip button.
			this.GetComponent<PlayNextAnimation> ().boss_dead = true;
			isDead = true;
			Status.SetActive (false);
			uiManager.ShowSkipButtonDelayed();
			
		} else {
			this.GetComponent<Animator>().Play("boss_damaged");
		}
	}
	
	private void BossAttacks(){
		Debug.Log("_____boss attack");
		uiManager.disableButtons();
		StartCoroutine(popupMessage(3.0f));
		this.GetComponent<Animator>().Play("bossAttack");
	}
	
	
	/// <summary>
	/// Resets all effect flags and sets them again from this delta's attacked, debuff, buff and
	/// recovered lists, matching entries against this spliter's name. When several attacked entries
	/// match, the last one's damage and kill flag are kept.
	/// </summary>
	public void MyPlayList()
	{
		EfList.AllReset();
		if(currentDelta.GetArray("attacked_user_list") == null) 
		{
			
		} else {
			JSONArray attacked = currentDelta.GetArray("attacked_user_list");
			
			for(int i = 0; i < attacked.Length; ++i)
			{
				string attacked_uid;
				// A uid can arrive as a string or as a number; when GetString yields null the
				// numeric form is used instead.
				if(attacked[i].Obj.GetString("uid") == null){
					attacked_uid = attacked[i].Obj.GetNumber("uid").ToString();
				} else {
					attacked_uid = attacked[i].Obj.GetString("uid");
				}
				Debug.Log(attacked_uid);
				// Enemies are also matched through the "EnemyWrapper" prefix, so uid "2" hits
				// EnemyWrapper2.
				if(attacked_uid.ToString () == myUID || ("EnemyWrapper" + attacked_uid.ToString () == myUID && attackSide == "rhs")){
					Debug.Log ("attk!:"+myUID);
					attackDamage = (int)attacked[i].Obj.GetNumber("damage");
					EfList.IsAttacked = true;
					EfList.IsKill = attacked[i].Obj.GetBoolean("is_kill");
					
				}
				// The boss is hit by uid "1" on the rhs side.
				if(attacked_uid.ToString () == "1" && attackSide == "rhs" && myUID == "BossWrapper"){
					Debug.Log ("attk!: BossWrapper");
					attackDamage = (int)attacked[i].Obj.GetNumber("damage");
					EfList.IsAttacked = true;
					EfList.IsKill = attacked[i].Obj.GetBoolean("is_kill");
				}
				if(attackSide == "lhs" && attacked_uid.ToString () == myUID)
				{
						Debug.Log ("attk!:"+myUID);
						attackDamage = (int)attacked[i].Obj.GetNumber("damage");
						EfList.IsAttacked = true;
						EfList.IsKill = attacked[i].Obj.GetBoolean("is_kill");
				}
			}
		}
		
		if(currentDelta.GetObject("debuff_user_list") == null) 
		{

		} else {
			// Buff and debuff lists are objects rather than arrays, so Main.AffectListGenerate
			// turns them into a list first; their uids are compared in numeric form.
			List<JSONObject> debuff = Main.AffectListGenerate(currentDelta.GetObject("debuff_user_list"));
			
			for(int i = 0; i < debuff.Count; ++i)
			{
				if(debuff[i].GetNumber("uid").ToString () == myUID){
					Debug.Log ("debuff!:"+myUID);
					EfList.IsDebuffed = true;
				}
			}
		}
		if(currentDelta.GetObject("buff_user_list") == null) 
		{
			Debug.Log("none");
		} else {
			List<JSONObject> buff = Main.AffectListGenerate(currentDelta.GetObject("buff_user_list"));
			
			for(int i = 0; i < buff.Count; ++i)
			{
				if(buff[i].GetNumber("uid").ToString () == myUID){
					Debug.Log ("buff!:"+myUID);
					EfList.IsBuffed = true;
				}
			}
		}
		if(currentDelta.GetArray("recovered_user_list") == null) 
		{
			
		} else {

			JSONArray recovered = currentDelta.GetArray("recovered_user_list");
			
			for(int i = 0; i < recovered.Length; ++i)
			{
				// Uses the string uid when present and otherwise the numeric one.
				if((recovered[i].Obj.GetString("uid") ?? recovered[i].Obj.GetNumber("uid").ToString ()) == myUID){
					Debug.Log ("recover!:"+myUID);
					EfList.IsRecovered = true;
				}
			}
		}
	}
	
	/// <summary>
	/// The message is read before the wait, so a delta replaced during the delay does not change
	/// what is shown.
	/// </summary>
	protected virtual IEnumerator popupMessage(float time){
		
		Debug.Log ("__________popup!");
		SoloBtnReceiver ui = GameObject.Find ("UIManager").GetComponent<SoloBtnReceiver> ();
		message = currentDelta.GetString("message");
		yield return new WaitForSeconds(time);
		ui.MessageOpen(message);
	}
	
	protected virtual IEnumerator analyzeAttackDelta(){

		// The short yield moves the attack to the next frame, after actionExe has set the effect
		// type.
		yield return new WaitForSeconds (0.001f);
		StartCoroutine(popupMessage(3.0f));
		MyAnimation.Play ("front_attack");
	}

	protected virtual void analyzeSkillDelta(){
		StartCoroutine(popupMessage(4.5f));
		MyAnimation.Play ("front_skill_no_cutin");
		Debug.Log ("other member");
	}
	/// <summary>
	/// The popup is delayed while reactions play right away, because the player's skill has already
	/// been shown through its cut-in.
	/// </summary>
	private void analyzeSoloSkillDelta(){
		StartCoroutine(popupMessage(3.0f));
		EndFirstAction();
		PlaySelect();

	}
	
	/// <summary>
	/// Handles enemy and boss deaths using the current myHP, which enemyState updates. The boss
	/// hides its HP bar, effect and rhs_1_count; an enemy fades out and hides its own counter.
	/// </summary>
	protected virtual void rhsDeadOrAlive(){
		currentContext = MainClass.Context;
		JSONObject rhs_member = currentContext.GetObject ("rhs").GetObject ("guild").GetObject ("member");
		JSONObject personal;
		if (myUID == "BossWrapper") {
			personal = rhs_member.GetObject("1");
			if (myHP == 0 && isDead == false) {
				isDead = true;
				MyAnimation.Play ("boss_death");
				
				this.gameObject.transform.FindChild("HP").gameObject.SetActive(false);
				if(GameObject.Find("Boss_effect") != null){
					GameObject.Find("Boss_effect").SetActive(false);
				}

				GameObject.Find("rhs_1_count").SetActive(false);

            	}
		} else {
			char rhsUid = myUID[12];
            personal = rhs_member.GetObject(rhsUid.ToString());

			if (myHP == 0 && isDead == false) {
				isDead = true;
				
				MyAnimation.Play ("enemy_disappear");
				
				this.gameObject.transform.FindChild("HP").gameObject.SetActive(false);
				
				GameObject.Find(
				    "rhs_" + rhsUid + "_count").SetActive(false);
			}
		}
	}
	public void RhsDeadOrAlive(){
		rhsDeadOrAlive();
	}
	/// <summary>
	/// Re-reads an ally's HP from the context and always plays idle or knock_out, even when nothing
	/// changed, then clears the animation flag through afterCare.
	/// </summary>
	protected virtual void deadOrAlive(){
		if (attackSide == "rhs")
		{
			return;
		}
		currentContext = MainClass.Context;
		JSONObject personal;
		JSONObject lhs_member = currentContext.GetObject (attackSide).GetObject("guild").GetObject ("member");
		if (attackSide == "rhs")
		{
			return;
		}
		else
			personal = lhs_member.GetObject(myUID);

		if(personal == null){
			return;
		}
		
		myHP = (int)personal.GetObject("solo_user_data").GetNumber("hp");
		
		if(maxHP == 0)
		{
			maxHP = (int)personal.GetObject("solo_user_data").GetNumber("hp_max");
		}
		if (myHP == 0)
		{
			isDead = true;
			MyAnimation.Play("knock_out");
		}
		else if(myHP > 0)
		{
			isDead = false;
			MyAnimation.Play("idle");
		}

		afterCare();
	}
	/// <summary>
	/// The one place in this class that lowers IsAnimation, which lets RefreshData redraw stats
	/// again.
	/// </summary>
	protected void afterCare()
	{
	
		MainClass.IsAnimation = false;
	}

	/// <summary>
	/// Fills one cut-in row: sets the user name label, draws the combo count as up to four digit
	/// sprites and passes the digits taken from the image path to the holder. For combo "27", the
	/// ten slot shows sprite 2, the one slot shows sprite 7, and the higher slots are hidden.
	/// </summary>
	protected virtual void cutinImagePathSend(string img_path, string cutin_position, string name, string combo_count){
		
		string img_id = img_path;
		string image_num = string.Empty;
		int num_count = combo_count.Length;
		int num;
		
		GameObject comboCutinObj = GameObject.Find("combo_cutin_"+ cutin_position);
	
		// All digits in the path are joined in order, so "a1b2" gives "12". A path with no digits
		// changes only the name label.
		System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(img_path, "[0-9]");
		
		((UILabel)comboCutinObj.transform.FindChild("combo_user_name").GetComponent<UILabel>()).text = name;

		if(matches.Count > 0){
			for(int i = 0; i < matches.Count; i++) {
				image_num += matches[i].Value;
			}
			// The string length picks how many slots show. An empty string, or one longer than
			// four characters, leaves the sprites as they were, and a non-digit character makes
			// int.Parse throw.
			switch(num_count)
			{
				
			case 1:
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_th").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 0);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_hu").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 0);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_ten").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 0);
				
				num = int.Parse (combo_count[0].ToString ());
				
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_one").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 1);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_one").GetComponent<UnityEngine.SpriteRenderer>()).sprite = combo_counts[num];
				
				break;
			case 2:
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_th").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 0);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_hu").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 0);
			
				num = int.Parse (combo_count[0].ToString ());
				
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_ten").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 1);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_ten").GetComponent<UnityEngine.SpriteRenderer>()).sprite = combo_counts[num];
				
				num = int.Parse (combo_count[1].ToString ());
				
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_one").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 1);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_one").GetComponent<UnityEngine.SpriteRenderer>()).sprite = combo_counts[num];
				break;
			case 3:
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_th").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 0);

				num = int.Parse (combo_count[0].ToString ());
				
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_hu").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 1);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_hu").GetComponent<UnityEngine.SpriteRenderer>()).sprite = combo_counts[num];
			
				num = int.Parse (combo_count[1].ToString ());
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_ten").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 1);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_ten").GetComponent<UnityEngine.SpriteRenderer>()).sprite = combo_counts[num];
				
				num = int.Parse (combo_count[2].ToString ());
				
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_one").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 1);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_one").GetComponent<UnityEngine.SpriteRenderer>()).sprite = combo_counts[num];
				break;
			case 4:
				num = int.Parse (combo_count[0].ToString ());
				
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_th").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 1);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_th").GetComponent<UnityEngine.SpriteRenderer>()).sprite = combo_counts[num];
				
				num = int.Parse (combo_count[1].ToString ());
				
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_hu").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 1);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_hu").GetComponent<UnityEngine.SpriteRenderer>()).sprite = combo_counts[num];
			
				num = int.Parse (combo_count[2].ToString ());
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_ten").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 1);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_ten").GetComponent<UnityEngine.SpriteRenderer>()).sprite = combo_counts[num];
				
				num = int.Parse (combo_count[3].ToString ());
				
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_one").GetComponent<UnityEngine.SpriteRenderer>()).color = new Color(255, 255, 255, 1);
				((UnityEngine.SpriteRenderer)comboCutinObj.transform.FindChild("combo_num_one").GetComponent<UnityEngine.SpriteRenderer>()).sprite = combo_counts[num];
				break;
			default:
				break;
			}
			jsonHolder.GetComboCutin(comboCutinObj, image_num);
		}
	}
	
	/// <summary>
	/// Awake runs before Start and before any cut-in, so the digit sprites are loaded before
	/// cutinImagePathSend uses them.
	/// </summary>
	private void Awake()
	{
		combo_counts = Resources.LoadAll<Sprite>("Sprites/combo_cutin/combo_number");
	}
}
