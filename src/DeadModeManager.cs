/*
 * Runs the dead-mode sequence during a siege. PerformDeadStatus checks the HP in SetSiegeData:
 * zero HP while the dead package is visible plays a 3 s knock-down, and positive HP in siege mode
 * 1 returns at once. Both paths end in backToNormal, which clears the siege info and switches Main
 * and the UI back to normal mode. Update does nothing until siegeJson is set, and after that it
 * refreshes the data each frame.
 */
using System.Collections;
using UnityEngine;
using Gemini;
using Boomlagoon.JSON;

public class DeadModeManager: MonoBehaviour
{
    GameObject deadPac;
    public GameObject deadUI;
    UIBtnObjects uiObjects;
    Main mainClass;
    int hitPoint;
    JsonHolder jsonData;
    JSONObject siegeJson;
    SetSiegeData siegeData;

    void Start(){
        mainClass = GameObject.Find ("GameManager").GetComponent<Main>();
        // dead_pac must be a direct child; it starts hidden and is shown from elsewhere when dead
        // mode begins.
        deadPac = this.transform.FindChild ("dead_pac").gameObject;
        uiObjects = GameObject.Find("UI_root_Canvas").GetComponent<UIBtnObjects>();
        siegeData = GameObject.Find("Castle_mode").GetComponent<SetSiegeData>();
        deadPac.SetActive (false);
    }

    void Update(){
        if (siegeJson == null) {
            return;
        }
        SetData();

        if (!mainClass.IsAnimation){
        }else{
            return;
        }
    }

    public void PerformDeadStatus(){
        deadStatus();
    }

    void deadStatus(){
        int _siegeMode = siegeData.SiegeParam.SiegeMode;
        if (hitPoint != siegeData.SiegeParam.Hp) {
            hitPoint = siegeData.SiegeParam.Hp;
        }
        // Zero HP always plays the knock-down whatever the siege mode; the early return to normal
        // needs mode 1.
        if (hitPoint == 0 && deadPac.activeSelf) {
            deadPac.GetComponent<Animator> ().Play ("knock_down");
            StartCoroutine (knockDownWait (3f));
        }else{
            if (hitPoint > 0 && deadPac.activeSelf && _siegeMode == 1) {
                backToNormal ();
            } 
        }
    }

    public void SetData(){
        jsonData = mainClass.AllData;
        hitPoint = siegeData.SiegeParam.Hp;
    }

    IEnumerator knockDownWait(float _time){
        yield return new WaitForSeconds (_time);
        deadPac.GetComponent<Animator> ().Play ("Normal");
        backToNormal ();
    }

    void backToNormal(){
        // jsonData is filled only by SetData, so SetData must have run before this.
        jsonData.SiegeInfo = string.Empty;
        deadPac.SetActive (false);
        mainClass.IsNormalMode = true;
        mainClass.IsDeadMode = false;
        // DeadModeToNormalMode and toNormalMode are both called, with the dead UI hidden in
        // between, before the action splitter runs again.
        mainClass.DeadModeToNormalMode ();
        deadUI.SetActive (false);
        mainClass.toNormalMode ();
        uiObjects.NormalModeStatusSet (5, 5);
        mainClass.ExeActionSpliter ();
        uiObjects.RightStatusShow ();
        mainClass.UpdateBGM();
    }
}
