/*
 * Fills the siege timer bar and castle HP bar each frame while the health wrapper is visible,
 * using the values in SetSiegeData. It also turns the cannon button on and off to match CanCannon.
 * The cached fields let the HP bar redraw only when the HP value changes.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

using Boomlagoon.JSON;

public class CastleUIManager : MonoBehaviour {
    public GameObject castleHealthWrapper;
    public Image castleTimeBar;
    public Image castleHPBar;
    public Button CannonBtn;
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
        if (castleHealthWrapper.activeSelf){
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
        // Times are epoch milliseconds; the total window is taken in whole seconds. Example: start
        // 1,000,000 ms and limit 1,600,000 ms give tsb 600; at 1,300 s past the epoch the fill is
        // (1600 - 1300) / 600 = 0.5.
        long tsb = (limitTime-startTime)/1000;
        // Timecop.UtcNow is the clock used here, so the bar follows whatever time that source
        // reports.
        System.DateTime date = Timecop.UtcNow;
        long tsn = (long)(date - epoch).TotalSeconds;
        float tsd = (float)(limitTime/1000-tsn)/tsb;
        castleTimeBar.fillAmount = tsd;
    }

    void hpBar(){
        long _hp     = siegeData.SiegeParam.Hp;
        long _maxHp = siegeData.SiegeParam.MaxHP;

        // maxHp is updated before the HP check so a new maximum is already in place when the ratio
        // is computed.
        if (maxHp != _maxHp){
            maxHp = _maxHp;
        }

        if(hp != _hp){
            hp = _hp;
            // Example: hp 300 of maxHp 1200 fills a quarter of the bar.
            float _hpBarData = (float)hp/(float)maxHp;
            castleHPBar.fillAmount = _hpBarData;
        }

        // These two checks copy CanCannon into the button: disabled buttons are drawn at half
        // alpha and enabled ones at full alpha. Each check acts only on a change, so nothing is
        // written when the state already matches.
        if (CannonBtn.enabled && !siegeData.SiegeParam.CanCannon){
            CannonBtn.enabled = false;
            CannonBtn.GetComponent<Image>().color = new Color (1f, 1f, 1f, 0.5f);
        }
        if (!CannonBtn.enabled && siegeData.SiegeParam.CanCannon){
            CannonBtn.enabled = true;
            CannonBtn.GetComponent<Image>().color = new Color (1f, 1f, 1f, 1f);
        }
    }
}
