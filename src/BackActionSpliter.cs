/*
 * Drives the battle animation of one back-row unit, whose GameObject name is its uid. Each frame,
 * Update looks for the unit's on-screen back object until it finds it, then refreshes data.
 * actionExe reads the current delta and routes it by action_type to the attack, skill, art,
 * art-ready or siege handlers. Those handlers reload the soldier texture, start an animator state
 * on PlayObj, and schedule the beam, meteor and message-popup coroutines with WaitForSeconds.
 * PlayObj must be found before actionExe runs, because the handlers use it without checks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine.UI;

public class BackActionSpliter : ActionSpliter {

    /// <summary>
    /// Found in Update, and stays null until AttackSide is "lhs" or "rhs".
    /// </summary>
    public GameObject PlayObj;

    /// <summary>
    /// Set once in Start when this object's name equals MainClass.PlayerID. It picks the player's
    /// own lhs display object and is passed to SolderLoad.Initialize.
    /// </summary>
    private bool isPlayer;

    private string message;


	// Use this for initialization
	void Start () {
        init();
        if(this.name == MainClass.PlayerID.ToString()){
            isPlayer = true;
        }
	}
	
	// Update is called once per frame
	void Update () {
        // Retried every frame until it succeeds. On "lhs" the local player uses a separate object
        // from the other left-side members, while "rhs" has one shared object.
        if(PlayObj == null && AttackSide != null){
            if(AttackSide == "lhs"){
                if(isPlayer){
                    PlayObj = GameObject.Find("lhs_back_myself_obj").transform.FindChild("back_obj").gameObject;
                }else{
                    PlayObj = GameObject.Find("lhs_back_obj").transform.FindChild("back_obj").gameObject;
                }
            }else if(AttackSide == "rhs"){
                PlayObj = GameObject.Find("rhs_back_obj").transform.FindChild("back_obj").gameObject;
            }
        }
        refreshData();
	}

    protected override void addDelta(){
        base.addDelta();
        // The base step runs first, and then CurrentDelta is taken from jsonHolder.DeltaData.
        CurrentDelta = jsonHolder.DeltaData;
    }

    public override void MyState(){
        currentContext = MainClass.Context;
    }

    /// <summary>
    /// Marks an animation as running, waits the given time, then dispatches on action_type. Only
    /// the art-ready branch, the siege branch with a hidden castle and unknown types clear
    /// IsAnimation here; the other branches leave it set.
    /// </summary>
    protected override IEnumerator actionExe(float time){
        MainClass.IsAnimation = true;
        yield return new WaitForSeconds(time);
        // Taken from PlayObj on first use, so PlayObj must already be set.
        if(effectPlayer == null){
            effectPlayer = PlayObj.GetComponent<AttackEffectPlayer>();
        }

        // special_charactor_effect "1" or "2" becomes attacktype 1 or 2, and anything else stays
        // 0. For example, "2" gives 2, which effectActive turns into a meteor only for job 184.
        int attacktype = 0;
        if(currentDelta.GetString("special_charactor_effect") == "1"){
            attacktype = 1;
        }else if(currentDelta.GetString("special_charactor_effect") == "2"){
            attacktype = 2;
        }

        // attack_effect "1", "2" and "3" map to slash, blow and arrow; any other code leaves
        // ef_val as it was.
        if(currentDelta.GetString("action_type") == "1"){
            if(currentDelta.GetString("attack_effect") == "1") {
                Debug.Log(this.name);
                effectPlayer.ef_val = "slash";
            }
            else if(currentDelta.GetString("attack_effect") == "2") {
                effectPlayer.ef_val = "blow";
            }
            else if(currentDelta.GetString("attack_effect") == "3") {
                effectPlayer.ef_val = "arrow";
            }
            StartCoroutine(analyzeAttackDelta(attacktype));
        }else if(currentDelta.GetString("action_type") == "3"){
            EndFirstAction();
            PlaySelect();   
        }else if(currentDelta.GetString("action_type") == "4"){
            analyzeArtEffectDelta();
        }else if(currentDelta.GetString("action_type") == "5"){
            // Unlike the plain attack, code "0" here sets "none", for which AttackEffectPlayer
            // plays nothing.
            if(currentDelta.GetString("attack_effect") == "1") {
                Debug.Log(this.name);
                effectPlayer.ef_val = "slash";
            }
            else if(currentDelta.GetString("attack_effect") == "2") {
                effectPlayer.ef_val = "blow";
            }
            else if(currentDelta.GetString("attack_effect") == "3") {
                effectPlayer.ef_val = "arrow";
            }else if(currentDelta.GetString("attack_effect") == "0") {
                effectPlayer.ef_val = "none";
            }
            analyzeSkillDelta();
        }else if(currentDelta.GetString("action_type") == "6"){
            analyzeArtReadyDelta();
            MainClass.IsAnimation = false;
        }else if(currentDelta.GetString("action_type") == "11"){
            // If the castle box is hidden, the siege step is skipped and the flag is cleared.
            if(!castleAction.CastleBox.activeSelf){
                MainClass.IsAnimation = false;
                yield break;
            }
            if(currentDelta.GetString("attack_effect") == "1") {
                Debug.Log(this.name);
                effectPlayer.ef_val = "slash";
            }
            else if(currentDelta.GetString("attack_effect") == "2") {
                effectPlayer.ef_val = "blow";
            }
            else if(currentDelta.GetString("attack_effect") == "3") {
                effectPlayer.ef_val = "arrow";
            }
            Debug.Log("go_siege");
            analyzeSiegeAttackDelta(attacktype);
        }else if(currentDelta.GetString("action_type") == "13"){
            EndFirstAction();
            PlaySelect();
        }else{
            MainClass.IsAnimation = false;
        }
    }

    /// <summary>
    /// Waits 0.1s, reloads the soldier for this unit's job, resolves the first attacked uid into
    /// AttackTarget, and for attacktype 1 slides PlayObj toward it. It then plays back_attack and
    /// schedules the effects and a popup three seconds later.
    /// </summary>
    protected override IEnumerator analyzeAttackDelta(int attacktype = 0){
        Debug.Log("[[[[[[Back attack!]]]]]");
        yield return new WaitForSeconds(0.1f);
        string uid = currentDelta.GetString("uid");
        string job_num = setJobNum();
        Debug.Log(attackSide);
        // The old texture is cleared and the soldier is reloaded with the job from setJobNum,
        // which is an empty string if this uid is not in its side's back list.
        PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SolderLoad>().DeleteTexture();
        PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SolderLoad>().Initialize(job_num, jsonHolder, isPlayer);
        // int.Parse throws unless job_mst_id holds an integer string.
        int solderID = int.Parse(currentDelta.GetString("job_mst_id"));
        Debug.Log("special_charactor_effect:" + currentDelta.GetString("special_charactor_effect"));
        List<JSONObject> attacked_list = Main.AffectListGenerate(currentDelta.GetObject("attacked_user_list"));
        // Expects at least one entry. A uid sent as a JSON number gives null from GetString, so
        // its numeric value is turned into a string instead; with no uid key, AttackTarget keeps
        // its previous value.
        if(attacked_list[0].ContainsKey("uid")){
            if(attacked_list[0].GetString("uid") == null){
                AttackTarget = attacked_list[0].GetNumber("uid").ToString();
            }else{
                AttackTarget = attacked_list[0].GetString("uid");
            }
        }
        // For attacktype 1 the unit moves over 0.7s to the target's y and z while keeping its own
        // x. The target is found by its uid name, and if it is missing this throws.
        if(attacktype == 1){
            GameObject AttackTargetObj = GameObject.Find(AttackTarget);
            Vector3 destination = AttackTargetObj.transform.position;
            Vector3 defaultposition = PlayObj.transform.position;
            iTween.MoveTo(PlayObj.transform.gameObject,new Vector3( defaultposition.x,destination.y,destination.z),0.7f);
        }
        PlayObj.GetComponent<Animator>().Play("back_attack");

        StartCoroutine(effectActive(attacktype,solderID));
        StartCoroutine(popupMessage(3.000f));
    }

    /// <summary>
    /// After 0.4s, attacktype 1 flashes the beam chosen by job id (186 or 188 to 192; other ids get
    /// none), and attacktype 2 spawns a meteor only for job 184.
    /// </summary>
    private IEnumerator effectActive(int attacktype, int solderID){
        yield return new WaitForSeconds(0.4f);
        if(attacktype == 1){
            switch(solderID){
                case 186: StartCoroutine(AppearBeam(PlayObj.GetComponent<ActionSpliter>().Hawkeye)); break;
                case 188: StartCoroutine(AppearBeam(PlayObj.GetComponent<ActionSpliter>().Mustang)); break;
                case 189: StartCoroutine(AppearBeam(PlayObj.GetComponent<ActionSpliter>().Hatsume1)); break;
                case 190: StartCoroutine(AppearBeam(PlayObj.GetComponent<ActionSpliter>().Hatsume2)); break;
                case 191: StartCoroutine(AppearBeam(PlayObj.GetComponent<ActionSpliter>().Hatsume3)); break;
                case 192: StartCoroutine(AppearBeam(PlayObj.GetComponent<ActionSpliter>().Hatsume4)); break;
            }
            
        }else if(attacktype == 2){
            if(solderID == 184){
                StartCoroutine(AppeaarMeteor("Alphonse"));
            }
        }
    }

    /// <summary>
    /// Blinks the beam: on at 0.5s, off and on again in the same frame at 0.667s, off at 0.907s, on
    /// at 1.127s and off at 1.477s.
    /// </summary>
    private IEnumerator AppearBeam(GameObject beam){
            yield return new WaitForSeconds(0.5f);
            beam.SetActive(true);
            yield return new WaitForSeconds(0.167f);
            beam.SetActive(false);
            beam.SetActive(true);
            yield return new WaitForSeconds(0.24f);
            beam.SetActive(false);
            yield return new WaitForSeconds(0.22f);
            beam.SetActive(true);
            yield return new WaitForSeconds(0.35f);
            beam.SetActive(false);
    }

    /// <summary>
    /// Resolves AttackTarget the same way as analyzeAttackDelta. It then shows three copies of the
    /// named prefab from Resources/Sprites/ex_attack, created at 0.5s, 0.667s and 1.127s and
    /// destroyed at 0.667s, 0.907s and 1.527s.
    /// </summary>
    private IEnumerator AppeaarMeteor(string effectname){
        Debug.Log("special_charactor_effect:" + currentDelta.GetString("special_charactor_effect"));
        List<JSONObject> attacked_list = Main.AffectListGenerate(currentDelta.GetObject("attacked_user_list"));
        if(attacked_list[0].ContainsKey("uid")){
            if(attacked_list[0].GetString("uid") == null){
                AttackTarget = attacked_list[0].GetNumber("uid").ToString();
            }else{
                AttackTarget = attacked_list[0].GetString("uid");
            }
        }
        yield return new WaitForSeconds(0.5f);
        GameObject Effect = Instantiate(Resources.Load("Sprites/ex_attack/" + effectname)) as GameObject;
        GameObject AttackTargetObj = GameObject.Find(AttackTarget);
        GameObject parentObj;

        // Copies are placed under the target's parent; if no object has the target's name, the
        // LeftMeteorHock object is used instead.
        if(AttackTargetObj != null){
            parentObj = AttackTargetObj.transform.parent.gameObject;
        }else{
            GameObject EffectHock = GameObject.Find("LeftMeteorHock");
            parentObj = EffectHock;
        }

        Effect.transform.parent = parentObj.transform;
        Effect.transform.localPosition = new Vector3(0.15f, -0.182f, 0);
        Effect.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);
        yield return new WaitForSeconds(0.167f);
        Destroy(Effect);

        GameObject Effect2 = Instantiate(Resources.Load("Sprites/ex_attack/" + effectname)) as GameObject;
        Effect2.transform.parent = parentObj.transform;
        Effect2.transform.localPosition = new Vector3(0.15f, -0.182f, 0);
        Effect2.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);
        yield return new WaitForSeconds(0.24f);
        Destroy(Effect2);

        yield return new WaitForSeconds(0.22f);
        GameObject Effect3 = Instantiate(Resources.Load("Sprites/ex_attack/" + effectname)) as GameObject;
        Effect3.transform.parent = parentObj.transform;
        Effect3.transform.localPosition = new Vector3(0.15f, -0.182f, 0);
        Effect3.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);
        yield return new WaitForSeconds(0.4f);
        Destroy(Effect3);
    }



    /// <summary>
    /// After one second, attacktype 1 turns off the Mustang and Hatsume beam objects; attacktype 2
    /// has nothing to turn off.
    /// </summary>
    private IEnumerator effectErase(int attacktype){
        yield return new WaitForSeconds(1f);
        if(attacktype == 1){
            PlayObj.GetComponent<ActionSpliter>().Mustang.SetActive(false);
            PlayObj.GetComponent<ActionSpliter>().Hatsume1.SetActive(false);
            PlayObj.GetComponent<ActionSpliter>().Hatsume2.SetActive(false);
            PlayObj.GetComponent<ActionSpliter>().Hatsume3.SetActive(false);
            PlayObj.GetComponent<ActionSpliter>().Hatsume4.SetActive(false);
        }else if(attacktype == 2){
        }
    }

    /// <summary>
    /// Schedules the popup, reloads the soldier, then picks the animation by whether the acting uid
    /// is the local player. Only the player gets the cutin version, the timed skill effect, and
    /// registration as cutinR's SkillStarter.
    /// </summary>
    protected override void analyzeSkillDelta(){
        string uid = currentDelta.GetString("uid");
        string job_num = setJobNum();
        StartCoroutine(popupMessage(3.000f));
        PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SolderLoad>().DeleteTexture();
        PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SolderLoad>().Initialize(job_num, jsonHolder, isPlayer);
        if(currentDelta.GetString("uid") == MainClass.PlayerID.ToString()){
            PlayObj.GetComponent<Animator>().Play("back_skill");
            StartCoroutine(skillAttackEffect(3.734f));
            cutinR.SkillStarter = this.gameObject;
        }else{
            PlayObj.GetComponent<Animator>().Play("back_skill_no_cutin");
        }
        
    }

    /// <summary>
    /// The art screen starts 3.2s in and ends at about 4.29s; the message popup follows at 5.2s.
    /// </summary>
    protected override void analyzeArtEffectDelta(){
        string uid = currentDelta.GetString("uid");
        string job_num = setJobNum();
        PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SolderLoad>().DeleteTexture();
        PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SolderLoad>().Initialize(job_num, jsonHolder, isPlayer);
        PlayObj.GetComponent<Animator>().Play("back_arts");
        StartCoroutine(playArtScreenTimer());
        StartCoroutine(popupMessage(5.2f));
    }

    protected override void analyzeSiegeAttackDelta(int attacktype){
        // Damage from the first entry, key "0", of attacked_user_list is always written to the
        // right-side castle label, whatever the attack side.
        Text damage_score = GameObject.Find("r_side_damage_castle").transform.FindChild("damage_score").GetComponent<Text>();
        damage_score.text = currentDelta.GetObject("attacked_user_list").GetObject("0").GetNumber("damage").ToString();

        StartCoroutine(popupMessage(4.244f));

        string uid = currentDelta.GetString("uid");
        string job_num = setJobNum();
        Debug.Log(attackSide);
        PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SolderLoad>().DeleteTexture();
        PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SolderLoad>().Initialize(job_num, jsonHolder, isPlayer);
        PlayObj.GetComponent<Animator>().Play("back_siege_attack");
        int solderID = int.Parse(currentDelta.GetString("job_mst_id"));
        StartCoroutine(effectActive(attacktype,solderID));
    }

    /// <summary>
    /// Empty override, so back-row units do nothing in this step.
    /// </summary>
    protected override void deadOrAlive(){

    }

    /// <summary>
    /// The message is read before the wait, so the popup shows the text from the delta that was
    /// current when it was scheduled, even if a newer delta arrives during the wait.
    /// </summary>
    protected override IEnumerator popupMessage(float time){
        message = currentDelta.GetString("message");
        yield return new WaitForSeconds(time);
        uiObjects.MessageOpen(message);
    }

    /// <summary>
    /// Finds this unit in its side's back list by matching Uid to the GameObject name and returns
    /// its JobMstId as a string. For example, on "lhs" with name "1024" and an entry with Uid 1024
    /// and JobMstId 186, it returns "186". No match, or any other side, gives an empty string.
    /// </summary>
    private string setJobNum(){
        string job_mst_id = string.Empty;
        if(attackSide == "lhs"){
            int length = MainClass.LhsBack.Count;
            for(int i=0; i<length; i++){
                if(MainClass.LhsBack[i].Uid.ToString() == this.name){
                    job_mst_id = MainClass.LhsBack[i].JobMstId.ToString();
                    return job_mst_id;
                }
            }
        }else if(attackSide == "rhs"){
            int length = MainClass.RhsBack.Count;
            for(int i=0; i<length; i++){
                if(MainClass.RhsBack[i].Uid.ToString() == this.name){
                    job_mst_id = MainClass.RhsBack[i].JobMstId.ToString();
                    return job_mst_id;
                }
            }
        }
        return job_mst_id;
    }

    /// <summary>
    /// After 3.2s it shows the art name, restarts art_start on layer 0 from normalized time 0,
    /// plays the name animation and greys out the UI, then hands off to afterArtScreen.
    /// </summary>
    private IEnumerator playArtScreenTimer(){
        yield return new WaitForSeconds(3.2f);
        Debug.Log(currentDelta);
        artNameText.text = currentDelta.GetString("art_name");
        artScreen.Play("art_start",0,0);
        artNameAnimation.Play("art_name_animation");
        uiObjects.GreyOutObject.SetActive(true);
        StartCoroutine(afterArtScreen());
    }

    /// <summary>
    /// Ends the first action 1.09s after the art screen starts.
    /// </summary>
    protected override IEnumerator afterArtScreen(){
        yield return new WaitForSeconds(1.09f);
        EndFirstAction();
    }

}
