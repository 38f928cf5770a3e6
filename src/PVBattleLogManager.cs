/*
 * Drives the PV battle log panel. On enable, it requests the situation from PVJsonHolder, and
 * receiveCheck waits until the situation holds a "data" array. It then trims stale entries, builds
 * entries for the new items and clears the situation. Each new entry is cloned from the party or
 * enemy template and starts an icon download into the shared ImgTexture cache. InsertTalk slides
 * the earlier entries down by the new entry's height. Close plays a sound, shows the gauge effect
 * and runs fadeOut, which ends by deactivating the panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Gemini;
using Boomlagoon.JSON;

using ImageCacheHolder = Gemini.ImageLoader.ImageCacheHolder;

public class PVBattleLogManager : MonoBehaviour
{
	public GameObject PartyObject;
	public GameObject EnemyObject;
	public GameObject GageEffectObject;

    private float pollingTime;
	private float defaultPosY;

	public PVJsonHolder jsonholder;

	public PVMain main;

	[System.NonSerialized]
	public Dictionary<string, Texture2D> ImgTexture = new Dictionary<string, Texture2D> ();

	public float FadeTime = 0.5f;
	public float FadeDistance = 100f;

    private WWW _data;

	private UIPanel panel;
	public UIPanel enemyScore;
	public UIPanel ownScore;

	/// <summary>
	/// battleLogObjects and battleLogs are parallel, so index n in each is the same entry with the
	/// oldest at index 0; they must always be added to and removed from together.
	/// </summary>
	List<GameObject> battleLogObjects = new List<GameObject>();
	List<PVBattleLog> battleLogs = new List<PVBattleLog>();
    
    IEnumerator receiveCheck()
    {
        JSONArray _delta = null;
        while (true)
        {
            // Checks once per frame until the requested response has filled situation with a data
            // array.
            if (jsonholder.situation.ContainsKey("data"))
            {
                _delta = jsonholder.situation.GetArray("data");
                break;
            }
            else
            {
                yield return null;
            }
        }
        // Removes entries from the oldest end until the oldest kept entry's act_time equals the
        // last data item's. If nothing matches, every entry is destroyed.
        while (battleLogs.Count > 0 && _delta[_delta.Length - 1].Obj.GetString("act_time") != battleLogs[0].Date)
        {
            Destroy(battleLogObjects[0]);
            battleLogObjects.RemoveAt(0);
            battleLogs.RemoveAt(0);
        }

		// Items with an index below makeNum are new; for example, 5 data items and 3 kept entries
		// give makeNum 2, built as index 1 then index 0.
		int makeNum = _delta.Length - battleLogObjects.Count;

        for (int i = makeNum-1; i >= 0; i--)
        {
            if (_delta[i].Obj.GetString("side") == "lhs")
            {
                battleLogObjects.Add((GameObject)Instantiate(PartyObject));
                battleLogObjects[battleLogObjects.Count - 1].transform.parent = PartyObject.transform.parent;
                battleLogObjects[battleLogObjects.Count - 1].transform.localPosition = PartyObject.transform.localPosition;
                battleLogObjects[battleLogObjects.Count - 1].transform.localScale = PartyObject.transform.localScale;
            }
            else
            {
                battleLogObjects.Add((GameObject)Instantiate(EnemyObject));
                battleLogObjects[battleLogObjects.Count - 1].transform.parent = EnemyObject.transform.parent;
                battleLogObjects[battleLogObjects.Count - 1].transform.localPosition = EnemyObject.transform.localPosition;
                battleLogObjects[battleLogObjects.Count - 1].transform.localScale =EnemyObject.transform.localScale;
            }

			// 非同期でアイコンを事前取得
			if (!ImgTexture.ContainsKey(_delta[i].Obj.GetString("img")))
			{
				// Skips urls that are already in the cache, because loadTexture adds its key as
				// soon as it starts.
				StartCoroutine(loadTexture(_delta[i].Obj.GetString("img")));
			}


			battleLogs.Add(battleLogObjects[battleLogObjects.Count - 1].GetComponent<PVBattleLog>());
			// HTML line breaks and literal backslash-n sequences both become real newlines before
			// Init sizes the label.
			string readable = _delta[i].Obj.GetString("readable_text").Replace ("<br>", "\n");
			readable = readable.Replace("\\n", "\n");

			// The returned entry height is the distance InsertTalk shifts the older entries.
			int size = battleLogs[battleLogs.Count - 1].Init (
				this,
				_delta[i].Obj.GetString("uid"),
				_delta[i].Obj.GetString("name"),
				readable,
				_delta[i].Obj.GetString("act_time"),
				_delta[i].Obj.GetString("img"));

			StartCoroutine(InsertTalk(size, battleLogObjects.Count-1));
        }
	
        // Clearing the situation makes the next receiveCheck wait for a new response instead of
        // reading this one again.
        jsonholder.situation.Clear();
    }


    // テクスチャ読込み
    private IEnumerator loadTexture(string url)
    {
        // The key is claimed with null before the request, so a second request for the same url is
        // not started; on error it stays null.
        ImgTexture.Add(url, null);

        string thisurl = "http://" + jsonholder.Host + url.Replace("\\", string.Empty);
        WWW _data = new WWW(thisurl);

		yield return _data;

		if(_data.error == null)
		{
			ImgTexture[url] = _data.texture;
		}
		else
		{
			Debug.Log(_data.error);
		}


    }

	IEnumerator InsertTalk(float space, int insertNum)
	{
		while (space > 0 && battleLogObjects.Count > 1)
		{
			// Moves at 480 units per second, clamped so the total shift equals space exactly; for
			// example, a space of 125 at 60 fps moves 8 per frame and takes 16 frames.
			float velocity = Time.deltaTime*480;
			if (space - velocity < 0)
				velocity = space;

			space -= velocity;

			// Only entries before insertNum, the older ones, are shifted; the new entry stays at
			// the template position.
			for(int i = 0; i < insertNum; i++)
			{
				battleLogObjects[i].transform.localPosition += Vector3.down * velocity;
			}

			// The new entry appears once 80 or fewer units remain. The line after the loop covers
			// a single entry, where the loop never runs.
			if (space <= 80)
				battleLogObjects [insertNum].SetActive (true);

			yield return null;
		}
		battleLogObjects[insertNum].SetActive(true);
	}

	void Awake()
	{
		panel = GetComponent<UIPanel> ();
		// Records the resting y that the fade positions are measured from.
		defaultPosY = transform.localPosition.y;
	}

	void OnEnable()
	{
		// The request is sent first, then receiveCheck waits for its result.
		jsonholder.GetSituation ();
		StartCoroutine(receiveCheck());
		StartCoroutine(fadeIn());

		// The score panels use render queue 3000 while the log is shown, and fadeOut sets them to
		// 4100.
		enemyScore.startingRenderQueue = 3000;
		ownScore.startingRenderQueue = 3000;
	}

	IEnumerator fadeIn()
	{
		float nowtime = 0;
		while (nowtime > 0)
		{
			panel.alpha = (FadeTime - nowtime) / FadeTime;

			float nowdistance = (FadeDistance) * nowtime / FadeTime;

			transform.localPosition = Vector3.right*transform.localPosition.x + Vector3.up*(defaultPosY -nowdistance);

			nowtime -= Time.deltaTime;
			yield return null;
		}
		// Ends with the panel at its resting y, fully opaque and with the gauge effect hidden.
		transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY);
		panel.alpha = 1;
		GageEffectObject.SetActive (false);
	}

	public void Close()
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_POPUP_01"));
		// The gauge effect is shown while closing and hidden again when fadeIn finishes.
		GageEffectObject.SetActive (true);
		StartCoroutine (fadeOut ());
	}

    void OnDisable()
    {
    }

	IEnumerator fadeOut()
	{
		float nowtime = 0;
		while (nowtime > 0)
		{
			panel.alpha = (nowtime) / FadeTime;

			float nowdistance = (FadeDistance) * (FadeTime - nowtime) / FadeTime;
			
			transform.localPosition = Vector3.right*transform.localPosition.x + Vector3.up*(defaultPosY -nowdistance);
			
			nowtime -= Time.deltaTime;
			yield return null;
		}
		// Ends with the panel FadeDistance below its resting y, fully transparent and inactive, so
		// the next activation runs OnEnable and requests data again.
		enemyScore.startingRenderQueue = 4100;
		ownScore.startingRenderQueue = 4100;
		transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY - FadeDistance);
		panel.alpha = 0;
		gameObject.SetActive (false);
	}

    void Update()
    {
    }
}
