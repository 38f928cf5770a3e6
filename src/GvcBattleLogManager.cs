/*
 * Shows a guild battle log as a vertical stack of uGUI entries. Each enable or reload asks the
 * shared GvcJsonHolder for the situation, and the callback rebuilds every entry from the JSON
 * "data" array. Entries are cloned from a player or enemy template and parented under the content
 * RectTransform. They are stacked downward using the running offset field, which also sets the
 * content height. Close clears the entries and hides the panel; Reload disables its button for
 * five seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Gemini;

using ImageCacheHolder = Gemini.ImageLoader.ImageCacheHolder;

public class GvcBattleLogManager : MonoBehaviour
{
    private GvcJsonHolder connector = null;

    /// <summary>
    /// Holds every cloned entry so clearAllLogs can destroy them.
    /// </summary>
    private List<GameObject> logData;
    private RectTransform contentsTransform = null;

    /// <summary>
    /// Running y position of the next entry; it starts at zero and moves downward as entries are
    /// added.
    /// </summary>
    private float offset;

    public RectTransform contentsPrefab;
    public GvcBattleLog playerLogPrefab;
    public GvcBattleLog enemyLogPrefab;

    public Button uiCloseButton = null;
    public Button uiReloadButton = null;

    // clear all battle log
    private void clearAllLogs() {
        // Resetting offset even when no entries exist puts the next entry back at the top.
        offset = 0.0f;

        if (logData.Count == 0) {
            return;
        }

        foreach (GameObject go in logData) {
            Destroy(go.gameObject);
        }

        logData.Clear();
    }

    // register common log
    private void registerLog(GvcBattleLog side, string userId, string name, string time, string text, string icon) {
        // The templates are deactivated in Awake, so each clone must be activated explicitly.
        GameObject go = Instantiate(side.gameObject) as GameObject;

        go.SetActive(true);

        GvcBattleLog battleLog = go.GetComponent<GvcBattleLog>();

        battleLog.Initialize(userId, name, time, text, icon);

        RectTransform rt = go.GetComponent<RectTransform>();
        rt.SetParent(contentsTransform);
        // Each entry sits at the current offset, and ResizeAndCalcNextOffset returns where the
        // next entry starts.
        rt.localPosition = new Vector3(0.0f, offset, 0.0f);
        rt.localScale = Vector3.one;

        logData.Add(go);

        offset = battleLog.ResizeAndCalcNextOffset(offset);

        // Content height is the negated offset; for example, entries ending at offset -240 make
        // the content 240 tall, and the width is kept.
        float newHeight = offset * -1.0f;

        Vector2 vec = contentsTransform.sizeDelta;

        contentsTransform.sizeDelta = new Vector2(vec.x, newHeight);
    }

    // building logs
    private void buildLogs(JSONObject situation) {
        // A missing or data-less response leaves the current entries on screen.
        if (situation == null || !situation.ContainsKey("data")) {
            return;
        }

        clearAllLogs();

        foreach (JSONValue value in situation.GetArray("data")) {
            // Only side "lhs" uses the player template; any other value uses the enemy template.
            GvcBattleLog side = !value.Obj.GetString("side").Equals("lhs") ? enemyLogPrefab : playerLogPrefab;
            string userId = value.Obj.GetString("uid");
            string name = value.Obj.GetString("name");
            string time = value.Obj.GetString("act_time");
            string text = value.Obj.GetString("readable_text");
            string imgUrl = value.Obj.GetString("img");

            // Entries whose guild_data_id is "0" get an empty icon url.
            if (value.Obj.GetString("guild_data_id") == "0") {
                imgUrl = string.Empty;
            }

            registerLog(side, userId, name, time, text, imgUrl);
        }
    }

    // load logs
    private void loadLogs() {
        connector.GetSituation(buildLogs);
    }

    public void Close() {
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));

        clearAllLogs();

        gameObject.SetActive(false);
    }

    public void Reload() {
        // The button stays disabled until restoreReloadButton runs five seconds later through
        // Invoke by method name.
        uiReloadButton.interactable = false;

        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));

        loadLogs();

        Invoke("restoreReloadButton", 5.0f);
    }

    void restoreReloadButton() {
        uiReloadButton.interactable = true;
    }

    void Awake() {
        // Requires a scene object named JsonDataHolder that carries a GvcJsonHolder component.
        connector = GameObject.Find("JsonDataHolder").GetComponent<GvcJsonHolder>();

        logData = new List<GameObject>();
        contentsTransform = contentsPrefab.GetComponent<RectTransform>();

        offset = 0.0f;

        // Hides the templates so that only the clones appear in the list.
        playerLogPrefab.gameObject.SetActive(false);
        enemyLogPrefab.gameObject.SetActive(false);

        uiCloseButton.onClick.AddListener(Close);
        uiReloadButton.onClick.AddListener(Reload);
    }

    void OnEnable() {
        // Every enable requests fresh data.
        loadLogs();
    }
}
