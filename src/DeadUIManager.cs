/*
 * Fills the timer bar and castle HP bar on the dead-mode screen each frame while its wrapper is
 * visible, reading SetSiegeData. It works the same way as the castle screen's bars but has no
 * cannon button. The fields cache the last values so the HP bar redraws only on a change.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

using Boomlagoon.JSON;

public class DeadUIManager : MonoBehaviour {
    public GameObject DeadStatusWrapper;
    public Image DeadTimeBar;
    public Image DeadCastleHPBar;
    JsonHolder connector;
    long limitTime;
    long startTime;
    long hp;
    long maxHp;
    SetSiegeData siegeData;

    void Start () {
        connector = GameObject.Find("JsonDataHolder").GetComponent<JsonHolder>();
        siegeData = GameObject.Find("Castle_mode").GetComponent<SetSiegeData>();
    }

    void Update () {
        if (DeadStatusWrapper.activeSelf){
            statusUpdate();
        }
    }

    void statusUpdate(){
        timeBar();
        hpBar();
    }

    void timeBar(){
        long _limitTime = siegeData.SiegeParam.LimitTime;
        long _startTime = siegeData.SiegeParam.StartTime;
        if (startTime != _startTime){
            startTime = _startTime;
        }
        if (limitTime != _limitTime){
            limitTime = _limitTime;
        }
        System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // Window length in whole seconds; the fill is the part of that window still left. Example:
        // a 600 s window with 150 s remaining fills 0.25.
        long tsb = (limitTime-startTime)/1000;
        System.DateTime date = Timecop.UtcNow;
        long tsn = (long)(date - epoch).TotalSeconds;
        // limitTime is divided down to seconds before the current second is subtracted; past the
        // limit the result is negative.
        float tsd = (float)(limitTime/1000-tsn)/tsb;
        DeadTimeBar.fillAmount = tsd;
    }

    void hpBar(){
        long _hp     = siegeData.SiegeParam.Hp;
        long _maxHp = siegeData.SiegeParam.MaxHP;

        // The maximum is refreshed first so a changed maximum is used in the same frame the HP
        // changes.
        if (maxHp != _maxHp){
            maxHp = _maxHp;
        }

        if(hp != _hp){
            hp = _hp;
            // Example: hp 450 of maxHp 900 fills half the bar.
            float _hpBarData = (float)hp/(float)maxHp;
            DeadCastleHPBar.fillAmount = _hpBarData;
        }
    }
}
