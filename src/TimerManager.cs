/*
 * Shows a countdown on the "battle_timer" label, redrawn once a second. Each tick recomputes the
 * remaining seconds from the server context's general.time_limit and general.time, both in
 * milliseconds. The countdown is reset only when that value changes, then shown and decremented
 * locally, so the label keeps ticking between server updates.
 */
using UnityEngine;

public class TimerManager : MonoBehaviour {
	
    private int ref_time_remaining = 0;
    private int before_time = 0;
    protected SoloJsonHolder jsonHolder;
    protected Boomlagoon.JSON.JSONObject currentContext;
    private int countdown = 0;
    protected TimeFormatter time_formatter;

    private UILabel battleTimer;

    void Start () {
        time_formatter = new TimeFormatter();
        ref_time_remaining = 0;
        countdown = 0;
        before_time = 0;
        battleTimer = GameObject.Find("battle_timer").GetComponent<UILabel>();
        jsonHolder = GameObject.Find("JsonDataHolder").GetComponent<SoloJsonHolder>();
        // The first tick comes one second after Start, then one every second.
        InvokeRepeating("redrawTimers", 1f, 1f);
	}

    private void redrawTimers()
    {
        if (jsonHolder.ContextData != null)
        {
            currentContext = jsonHolder.ContextData;
            calcSoloLimitTime();
        }
        soloBattleTimer(time_formatter.formatTime(countdown));
        // The displayed value is decremented after drawing and held at zero instead of going
        // negative.
        if (--countdown < 0) countdown = 0;
    }


    private void soloBattleTimer(string time_string)
    {
        battleTimer.text = time_string;
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update () {
	}

    void calcSoloLimitTime()
    {
        double time_limit = (double)currentContext.GetObject("general").GetNumber("time_limit") / 1000.0f;
        double time = (double)currentContext.GetObject("general").GetNumber("time") / 1000.0f;
        // Worked example: time_limit 180000 and time 60500 give 119.5 seconds, truncated to 119; a
        // result below zero shows as 0.
        ref_time_remaining = (int)(time_limit - time) < 0 ? 0 : (int)(time_limit - time);

        // An unchanged server value leaves the local countdown running instead of snapping it back
        // each second.
        if (ref_time_remaining != before_time)
        {
            countdown = ref_time_remaining;
            before_time = ref_time_remaining;
        }
    }
}
