/*
 * Drives the castle-siege display on the battle screen. Each frame Update waits until SetSiegeData
 * holds siege parameters, copies the hit points and shared JSON holder from Main, and checks the
 * castle state while Main is not animating. A delta with action type "15" plays the cannon, and at
 * zero hit points CastleDamage plays the knock-down. Both end in knockDownWait and then
 * backToNormal. Main.IsAnimation acts as a lock: it is set while these timed sequences run, which
 * keeps castleStatus from starting a second sequence on top. backToNormal hands control back to
 * Main's normal mode and restores the normal UI.
 */
using System.Collections;
using UnityEngine;
using Gemini;
using Boomlagoon.JSON;

public class CastleActionSpliter: MonoBehaviour{
    public GameObject Cannon;
    public GameObject castleUI;
    GameObject castleBox;
    bool isDestroied;
    int hitPoint;
    Main mainClass;
    JsonHolder jsonData;
    JSONObject siegeDelta;
    UIBtnObjects uiObjects;
    GameObject damageScore;
    SetSiegeData siegeData;

    public int HitPoint {
        get{ return this.hitPoint; }
        set{ this.hitPoint = value; }
    }

    public GameObject CastleBox
    {
        get { return this.castleBox; }
    }

    public GameObject CastleObject;

    void Start(){
        mainClass = GameObject.Find("GameManager").GetComponent<Main>();
        // castle_pac must be a direct child of this object; it is hidden at start and is shown
        // from elsewhere when a siege begins.
        castleBox = this.gameObject.transform.FindChild("castle_pac").gameObject;
        uiObjects = GameObject.Find("UI_root_Canvas").GetComponent<UIBtnObjects>();
        damageScore = GameObject.Find("r_side_damage_castle");
        siegeData = GameObject.Find("Castle_mode").GetComponent<SetSiegeData>();
        castleBox.SetActive(false);
    }

    void Update(){
        if (siegeData.SiegeParam == null) {
            return;
        }
        // Refreshed every frame, so hitPoint always matches the server value before castleStatus
        // runs.
        SetData();

        if (!mainClass.IsAnimation) {
            castleStatus();
        }

        // In siege mode 2 the rear buttons stay hidden for players who are not vanguard;
        // backToNormal shows them again.
        if (!mainClass.PlayerIsVangurad && siegeData.SiegeParam.SiegeMode == 2 && uiObjects.RearBtns.activeSelf){
            uiObjects.RearBtns.SetActive(false);
        }
    }

    public void SetData(){
        jsonData = mainClass.AllData;
        hitPoint = siegeData.SiegeParam.Hp;
    }

    public void CastleStart()
    {
        // stand_by is played and then start is played right away, so start is the state that ends
        // up active.
        castleBox.GetComponent<Animator>().Play("stand_by");
        castleBox.GetComponent<Animator>().Play("start");
    }

    public void CastleDamage(){
        // Only a zero-HP hit on a visible castle in siege mode 1 starts the knock-down; any other
        // hit plays the hit reaction and releases the animation lock at once.
        if (hitPoint == 0 && castleBox.activeSelf && siegeData.SiegeParam.SiegeMode == 1)
        {
            Debug.Log("castle_damage");
            castleBox.GetComponent<Animator>().Play("attacked");
            damageScore.GetComponent<Animator>().Play("damage_jump");
            StartCoroutine(castleDown());
        }else{
            Debug.Log("castle_damage");
            StartCoroutine(adjustCastleTransform());
            castleBox.GetComponent<Animator>().Play("attacked");
            damageScore.GetComponent<Animator>().Play("damage_jump");
            mainClass.IsAnimation = false;
        }
    }

    IEnumerator adjustCastleTransform()
    {
        // scale is read and written back unchanged, so only the position moves during the first
        // 1.77 s; after the wait both position and a 1x1 scale are set.
        Vector3 position = CastleObject.transform.localPosition;
        Vector3 scale = CastleObject.transform.localScale;
        position = new Vector3(0.634f, -0.673f);
        CastleObject.transform.localPosition = position;
        CastleObject.transform.localScale = scale;
        yield return new WaitForSeconds(1.77f);
        position = new Vector3(0.625f, -0.745f);
        scale = new Vector3(1f, 1f);
        CastleObject.transform.localPosition = position;
        CastleObject.transform.localScale = scale;
    }

    /// <summary>
    /// The 1.77 s wait matches the delay in adjustCastleTransform, so the attacked animation plays
    /// first. The knock-down then takes 3.3 s more before normal mode returns.
    /// </summary>
    IEnumerator castleDown(){
        yield return new WaitForSeconds(1.77f);
        castleBox.GetComponent<Animator>().Play("castle_down");
        mainClass.IsAnimation = true;
        StartCoroutine(knockDownWait(3.3f));
    }

    public void ForcebackToNormal()
    {
        if (castleBox.activeSelf && siegeData.SiegeParam.SiegeMode == 1)
        {
            backToNormal();
        }
    }

    public void ForceCastleKnockdown()
    {
        // Ignored while another sequence holds the animation lock, so two knock-down timers cannot
        // run at once.
        if (mainClass.IsAnimation)
        {
            return;
        }
        if (hitPoint == 0 && castleBox.activeSelf && siegeData.SiegeParam.SiegeMode == 1)
        {
            castleBox.GetComponent<Animator>().Play("castle_down");
            StartCoroutine(knockDownWait(3.3f));
        }
    }

    void castleStatus(){
        if (siegeData.SiegeParam == null) {
            return;
        }

        if (jsonData == null) {
            return;
        }

        if (hitPoint != siegeData.SiegeParam.Hp) {
            hitPoint = siegeData.SiegeParam.Hp;
        }

        // Clearing DeltaData right after it is matched makes the cannon fire once per delta. The
        // lock stops castleStatus from running again until knockDownWait releases it after 2 s
        // plus 3.8 s.
        if (jsonData.DeltaData != null && jsonData.DeltaData.GetString("action_type") == "15"){
            mainClass.IsAnimation = true;
            jsonData.DeltaData = null;
            Cannon.SetActive(true);
            Cannon.GetComponent<Animator>().Play("fire");
            StartCoroutine(cannonWait());
        }else {
            // A castle that is visible in mode 1 but still has HP left goes straight back to
            // normal without any knock-down animation.
            if (hitPoint > 0 && castleBox.activeSelf && siegeData.SiegeParam.SiegeMode == 1) {
                backToNormal();
            }
        }
    }

    IEnumerator cannonWait(){
        SoundManager.Instance.PlaySE (SoundMapper.Solve("SE_CIEGE_01"));
        yield return new WaitForSeconds(2f);
        Cannon.SetActive(false);
        castleBox.GetComponent<Animator>().Play("castle_cannon_down");
        StartCoroutine(knockDownWait(3.8f));
    }

    IEnumerator knockDownWait(float _time){
        SoundManager.Instance.PlaySE (SoundMapper.Solve("SE_CIEGE_02"));
        yield return new WaitForSeconds (_time);
        mainClass.IsAnimation = false;
        backToNormal();
    }

    void backToNormal(){
        // jsonData comes from SetData, so the siege parameters must have been present at least
        // once before this runs.
        jsonData.SiegeInfo = string.Empty;
        Debug.Log("stand_by");
        mainClass.IsAnimation = false;
        castleBox.SetActive(false);
        mainClass.IsNormalMode = true;
        mainClass.IsSiegeMode = false;
        castleUI.SetActive(false);
        mainClass.ExeActionSpliter();
        uiObjects.RightStatusShow();
        uiObjects.RearSiegeBtns.SetActive(false);
        // Rear buttons come back only for players who are not vanguard, which reverses the hiding
        // done in Update.
        if (!mainClass.PlayerIsVangurad){
            uiObjects.RearBtns.SetActive(true);
        }
        uiObjects.skillManager.SkillPopUpClose();
        uiObjects.SkillStartBtnGroup.BtnEnable();
        mainClass.UpdateBGM();
    }
}
