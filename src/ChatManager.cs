/*
 * Shows a chat panel built from NGUI clones of a self or other template, fed by polling
 * jsonholder. OnEnable and SendText both ask jsonholder for the log and start receiveCheck.
 * receiveCheck waits for jsonholder.message to hold a "data" array, drops the rows that no longer
 * line up with it, clones rows for the new entries and slides them in with InsertTalk. Row images
 * are downloaded once per URL into the ImgTexture cache. Close moves the panel to its hidden
 * position and deactivates it, which also ends its coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatManager : MonoBehaviour
{

    //プレファブ親オブジェクト（クローン君の親です．）
	public GameObject SelfTalkObject;
	public GameObject OtherTalkObject;

    //ヒット相手ステルスボタン このパネルが出てる間はステルスボタンは操作不能
    public GameObject GageEffectObject;


    //ポーリングするタイミング　プラスアルファ書くとチャットが弾かれる可能性を減らせる
    //今回は基本シンメトリックだから3秒　ワールドとかクラス全体のチャットとかは間隔長めにせんといかんと思います．
    private float pollingTime;

    //条件：位置調整用
	private float defaultPosY;

	public JsonHolder jsonholder;          //ゲームの基本クラスにあったもの

    public Main main;   //ユーザーの詳細ステータス取ってくるのに使用

    private WWW _data;

    private UIPanel panel;

    /// <summary>
    /// True from the start of receiveCheck until it has cleared jsonholder.message.
    /// </summary>
    private bool receiving;//ロード中ですよ～

    public UIPanel enemyScore;
    public UIPanel ownScore;

    /// <summary>
    /// chatObjects and chats are parallel lists: index i holds a clone and its Chat component,
    /// removals always happen at index 0 of both and additions at the end of both.
    /// </summary>
    private List<UnityEngine.GameObject> chatObjects = new List<UnityEngine.GameObject>();
    private List<Chat> chats = new List<Chat>();


    public float FadeTime = 0.5f;
    /// <summary>
    /// How far below defaultPosY the panel sits once hidden.
    /// </summary>
    public float FadeDistance = 100f;

    //表示する画像のキャッシュ
    [System.NonSerialized]
    public Dictionary<string, UnityEngine.Texture2D> ImgTexture = new Dictionary<string, UnityEngine.Texture2D>();

    /// <summary>
    /// Ignores an empty label or one still showing the fixed prompt text, and cuts longer text to
    /// its first 50 characters, e.g. a 60-character message loses its last 10. The rest of the
    /// round trip runs in sendTextReceiveCheck.
    /// </summary>
    public void SendText(UILabel TextLabel, UIInput TextInput)
    {
        if (TextLabel.text.Length <= 0) return;
        if (TextLabel.text == "50文字以内で投稿してください") return;
        if (TextLabel.text.Length > 50)
            TextLabel.text = TextLabel.text.Remove(50);

        jsonholder.SendText(TextLabel.text, null);
        StartCoroutine(sendTextReceiveCheck(TextLabel, TextInput));
    }

    /// <summary>
    /// Waits for the send to finish, requests the log and waits for that too; only then clears the
    /// label and input, so the typed text stays until the round trip ends.
    /// </summary>
    IEnumerator sendTextReceiveCheck(UILabel TextLabel, UIInput TextInput)
    {
        while (jsonholder.sending)
            yield return null;
        jsonholder.RecieveText(null);
        while (jsonholder.recieving)
            yield return null;
        TextLabel.text = string.Empty;
        TextInput.value = string.Empty;
        StartCoroutine(receiveCheck(600f, true));
    }

    //ここから下数行はポーリングの基本的な流れ
    //insertvelocityは表示の際の速さ  スクロールビューの中心が0  o- Content(The boxes)
    //最終的に，割り込みできないによりだんだんinsertvelocityに速度が近づき
    //表示が加速しているように見える      -        Box2
    //Box1 Box2 Box3 Box4 Box5 Box6 Box7      -    割り込み前
    //Box1 Box2 Box3 Box4 Box5 Box6 Box7 Box8 - 割り込み瞬間-insertvelocityの速度で割り込む
    //Box
    //   Box8      -   割り込み後
    //Box1 Box2 Box3 Box4 Box5 Box6 Box7      - 上手く計算(WindowBoxが2だったら(座標的には-300座標にBox7がある))のでOKです．
    IEnumerator receiveCheck(float insertvelocity, bool tweenOn)
    {
        receiving = true;
        Boomlagoon.JSON.JSONArray _delta = new Boomlagoon.JSON.JSONArray();
        // The response is detected only by the "data" key appearing, which is why message is
        // cleared at the end.
        while (true)
        {
            if(jsonholder.message.ContainsKey("data"))
            {
                _delta = jsonholder.message.GetArray("data");
                break;
            }
            yield return null;
        }

        // The response's last item is matched against the front row: rows are dropped from the
        // front until chats[0].Date equals that item's insert_date. Example: 10 rows shown and the
        // reply has one new message at its start, so its last item matches the second row; one row
        // is removed, and makeNum = 10 - 9 = 1 clones only _delta[0]. If no row ever matches,
        // every row is removed and the whole list is rebuilt.
        while (chats.Count > 0 && _delta.Length > 0 && _delta[_delta.Length - 1].Obj.GetString("insert_date") != chats[0].Date)
        {
            Destroy(chatObjects[0]);
            chatObjects.RemoveAt(0);
            chats.RemoveAt(0);
        }

        // Count of leading _delta items that have no row yet; zero or negative creates nothing.
        int makeNum = _delta.Length - chatObjects.Count;
        
        // Walking backwards appends higher-indexed items first, so _delta[0] ends up last in both
        // lists and gets the last InsertTalk.
        for (int i = makeNum - 1; i >= 0; i--)
        {
            // uid is parsed to compare with main.PlayerID; int.Parse throws on a non-numeric uid.
            if (int.Parse(_delta[i].Obj.GetString("uid")) == main.PlayerID)
            {
                chatObjects.Add(Instantiate(SelfTalkObject) as GameObject);
                chatObjects[chatObjects.Count - 1].transform.parent = SelfTalkObject.transform.parent;
                chatObjects[chatObjects.Count - 1].transform.localPosition = SelfTalkObject.transform.localPosition;
                chatObjects[chatObjects.Count - 1].transform.localScale = SelfTalkObject.transform.localScale;
            }
            else
            {
                chatObjects.Add(Instantiate(OtherTalkObject) as GameObject);
                chatObjects[chatObjects.Count - 1].transform.parent = OtherTalkObject.transform.parent;
                chatObjects[chatObjects.Count - 1].transform.localPosition = OtherTalkObject.transform.localPosition;
                chatObjects[chatObjects.Count - 1].transform.localScale = OtherTalkObject.transform.localScale;
            }
            // loadTexture adds the key before its first yield, so a later item in this same loop
            // with the same img already finds it.
            if (!ImgTexture.ContainsKey(_delta[i].Obj.GetString("img")))
                StartCoroutine(loadTexture(_delta[i].Obj.GetString("img")));

            chats.Add(chatObjects[chatObjects.Count - 1].GetComponent<Chat>());
            chats[chats.Count - 1].Init(this, _delta[i].Obj.GetString("uid"), _delta[i].Obj.GetString("name"), _delta[i].Obj.GetString("message"), _delta[i].Obj.GetString("insert_date"), _delta[i].Obj.GetString("img"), tweenOn);
            // 180 is the gap each new row opens: every earlier row is pushed down that far before
            // the new one is activated.
            StartCoroutine(InsertTalk(180, chatObjects.Count - 1, insertvelocity));
        }
        // Clearing the message makes the next receiveCheck wait for a fresh reply instead of
        // reusing this one.
        jsonholder.message.Clear();
        receiving = false;
    }

    //　ここまで

    IEnumerator loadTexture(string url)
    {
        ImgTexture.Add(url, null);//こうすると，何回もWWW呼ばないで済む．（処理先行のためミスりません）
        // Backslashes are stripped only for the URL; the dictionary key stays the raw string used
        // for lookups.
        string thisurl = "http://" + jsonholder.Host + url.Replace("\\", string.Empty);
        WWW _data = new WWW(thisurl);
        yield return _data;
        // On failure the entry stays null.
        if (_data.error == null)
            ImgTexture[url] = _data.texture;
        else
            Debug.Log(_data.error);
    }

    //これにDeltaに記録されているチャット数を突っ込んでくことで割り込み表示がなされます. 上部にかくれてると思う．
    IEnumerator InsertTalk(float space, int insertNum, float insertvelocity)
    {
        // Each frame moves rows 0..insertNum-1 down by deltaTime*insertvelocity, the last step
        // clamped so the total is exactly space; at 600 units/s and 60 fps that is 10 units per
        // frame, 18 frames for 180. With a single row nothing moves.
        while (space > 0 && chatObjects.Count > 1/*最初は割り込みできないように*/)
        {
            float velocity = Time.deltaTime * insertvelocity;
            if (space - velocity < 0)
                velocity = space;
            space -= velocity;
            for (int i = 0; i < insertNum; i++)
            {
                chatObjects[i].transform.localPosition += Vector3.down * velocity;
            }
            yield return null;
        }
        // The new row is switched on only after its gap is open.
        chatObjects[insertNum].SetActive(true);
    }

    void Awake()
    {
        // The NGUI panel whose alpha the show and hide routines set.
        panel = GetComponent<UIPanel>();
        defaultPosY = transform.localPosition.y;
    }

    void OnEnable()
    {
        pollingTime = 5.0f;//別に気にしなくていい
        StartCoroutine(fadeIn());
        jsonholder.RecieveText(null);
        StartCoroutine(receiveCheck(600f, true));

        // Both score panels use render queue 3000 while the chat is shown; fadeOut sets them back
        // to 4100.
        enemyScore.startingRenderQueue = 3000;
        ownScore.startingRenderQueue = 3000;
    }

    IEnumerator fadeIn()
    {
        float nowtime = 0f;
        while (nowtime > 0f)
        {
            panel.alpha = (FadeTime - nowtime) / FadeTime;
            float nowdistance = FadeDistance * (nowtime) / FadeTime;
            transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY - nowdistance);
            nowtime -= Time.deltaTime;
            yield return null;
        }
        // Ends with the panel at its resting height and fully opaque, then hides GageEffectObject,
        // which Close shows again.
        transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY);
        panel.alpha = 1f;

        GageEffectObject.SetActive(false);
    }

    public void Close()
    {
        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
        // GageEffectObject is shown before the panel starts hiding.
        GageEffectObject.SetActive(true);
        StartCoroutine(fadeOut());
    }

    IEnumerator fadeOut()
    {
        float nowtime = 0f;
        while (nowtime > 0f)
        {
            panel.alpha = nowtime / FadeTime;
            float nowdistance = FadeDistance * (FadeTime - nowtime) / FadeTime;
            transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY - nowdistance);
            nowtime -= Time.deltaTime;
            yield return null;
        }
        enemyScore.startingRenderQueue = 4100;
        ownScore.startingRenderQueue = 4100;

        // Final state is defaultPosY - FadeDistance with alpha 0.
        transform.localPosition = Vector3.right * transform.localPosition.x + Vector3.up * (defaultPosY - FadeDistance);
        panel.alpha = 0f;
        // Deactivating the object stops every coroutine still running on this component, such as a
        // pending receiveCheck or InsertTalk; the next OnEnable starts a fresh request.
        gameObject.SetActive(false);
    }

    void OnDisable()
    {
    }

    void Update()
    {
    }
}
