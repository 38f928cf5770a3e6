/*
 * Runs the solo battle log panel on a polling loop. While the panel is active, Update requests the
 * situation from SoloJsonHolder every three seconds and starts receiveCheck. receiveCheck waits
 * for a "data" array, trims stale entries, builds entries for the new items and clears the
 * situation. Icons are fetched into the shared ImgTexture cache that each SoloBattleLog waits on,
 * and InsertTalk slides older entries down to make room. Opening and Close fade the panel's alpha
 * and slide it by FadeDistance over FadeTime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Gemini;
using Boomlagoon.JSON;

using ImageCacheHolder = Gemini.ImageLoader.ImageCacheHolder;

public class SoloBattleLogManager : MonoBehaviour
{
	public GameObject PartyObject;
	public GameObject EnemyObject;

    /// <summary>
    /// Seconds since the last request; Update compares it to three.
    /// </summary>
    private float pollingTime;
	private float defaultPosY;

	public SoloJsonHolder jsonholder;

	public SoloMain main;

	[System.NonSerialized]
	public Dictionary<string, Texture2D> ImgTexture = new Dictionary<string, Texture2D> ();

	public float FadeTime = 0.5f;
	public float FadeDistance = 100f;

    private WWW _data;

	private UIPanel panel;

    /// <summary>
    /// Parallel to battleLogs, with the oldest entry at index 0; both lists must change together.
    /// </summary>
    List<GameObject> battleLogObjects = new List<GameObject>();
	List<SoloBattleLog> battleLogs = new List<SoloBattleLog>();
    
    IEnumerator receiveCheck()
    {
        JSONArray _delta = null;
        while (true)
        {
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
        // last data item's, which lines the kept entries up with the array's tail.
        while (battleLogs.Count > 0 && _delta[_delta.Length - 1].Obj.GetString("act_time") != battleLogs[0].Date)
        {
            Destroy(battleLogObjects[0]);
            battleLogObjects.RemoveAt(0);
            battleLogs.RemoveAt(0);
        }

		// For example, 6 data items and 4 kept entries give makeNum 2, so index 1 is built and
		// then index 0.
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
				// Skips urls already in the cache, because loadTexture adds its key right away.
				StartCoroutine(loadTexture(_delta[i].Obj.GetString("img")));
			}


			battleLogs.Add(battleLogObjects[battleLogObjects.Count - 1].GetComponent<SoloBattleLog>());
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
	
        // Clearing makes the next receiveCheck wait for a fresh response.
        jsonholder.situation.Clear();
    }


    // テクスチャ読込み
    private IEnumerator loadTexture(string url)
    {
        // The key is claimed with null before the request, so the same url is not fetched twice;
        // on error it stays null.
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
			// Moves at 600 units per second, clamped to the remaining space; for example, a space
			// of 125 at 60 fps moves 10 per frame and takes 13 frames.
			float velocity = Time.deltaTime*600;
			if (space - velocity < 0)
				velocity = space;

			space -= velocity;

			for(int i = 0; i < insertNum; i++)
			{
				battleLogObjects[i].transform.localPosition += Vector3.down * velocity;
			}

			// The new entry appears once 80 or fewer units remain; the line after the loop covers
			// a single entry.
			if (space <= 80)
				battleLogObjects [insertNum].SetActive (true);

			yield return null;
		}
		battleLogObjects[insertNum].SetActive(true);
	}

	void Awake()
	{
		panel = GetComponent<UIPanel> ();
		// Records the resting y that the fades are measured from.
		defaultPosY = transform.localPosition.y;
	}

	void OnEnable()
	{
		// Starting at 5, above the 3-second threshold, makes the first Update after enabling
		// request data immediately.
		pollingTime = 5f;

		StartCoroutine(fadeIn());
	}

	IEnumerator fadeIn()
	{
		float nowtime = FadeTime;
		while (nowtime > 0)
		{
			// Alpha rises from 0 to 1 while the panel rises from FadeDistance below its resting y;
			// with the defaults, nowtime 0.25 gives alpha 0.5 and a position 50 units below.
			panel.alpha = (FadeTime - nowtime) / FadeTime;

			float nowdistance = (FadeDistance) * nowtime / FadeTime;

			transform.localPosition = Vector3.right*transform.localPosition.x + Vector3.up*(defaultPosY -nowdistance);

			nowtime -= Time.deltaTime;
			yield return null;
		}
		// Sets the exact end values, because the last loop frame ran with nowtime still above
		// zero.
		transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY);
		panel.alpha = 1;
	}

	public void Close()
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_POPUP_01"));
		StartCoroutine (fadeOut ());
	}

	IEnumerator fadeOut()
	{
		float nowtime = FadeTime;
		while (nowtime > 0)
		{
			// The reverse of fadeIn: alpha falls from 1 to 0 while the panel sinks toward
			// FadeDistance below its resting y.
			panel.alpha = (nowtime) / FadeTime;
			
			float nowdistance = (FadeDistance) * (FadeTime - nowtime) / FadeTime;
			
			transform.localPosition = Vector3.right*transform.localPosition.x + Vector3.up*(defaultPosY -nowdistance);
			
			nowtime -= Time.deltaTime;
			yield return null;
		}
		// Ends below its resting y, transparent and inactive, which also stops Update's polling
		// until the panel is enabled again.
		transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY - FadeDistance);
		panel.alpha = 0;
		gameObject.SetActive (false);
	}

    void Update()
    {
        pollingTime += Time.deltaTime;
		if (pollingTime > 3f)
        {
			jsonholder.GetSituation ();
            StartCoroutine(receiveCheck());
            // Resetting after each request restarts the three-second count.
            pollingTime = 0;
        }
    }
}
