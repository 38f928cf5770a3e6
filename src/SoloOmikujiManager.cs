/*
 * Shows the omikuji result in solo battle. Start finds the card object, its "omikuji_img" child
 * and the SoloJsonHolder by name in the scene, and it must run before OmikujiImgSet, which uses
 * those references. OmikujiImgSet maps the server's "message" text to a two-digit image code and
 * plays a sound effect. It then passes the code and the image object to the holder and plays the
 * card's bounce animation.
 */
using Aries.FileManager;
using Boomlagoon.JSON;
using Gemini;
using UnityEngine;

/// <summary>
/// SoloBattle, おみくじ制御用クラス
/// </summary>
public class SoloOmikujiManager : MonoBehaviour
{
    //---正規参照---
    /// <summary> おみくじ結果表示部分 </summary>
    public GameObject OmikujiPanel;
    /// <summary> おみくじ使用ボタン </summary>
    public UIButton UseOmikujiBtn;
    /// <summary> おみくじ無視ボタン </summary>
    public GameObject NothingOmikujiBtn;
    /// <summary> ステージ選択画面へボタン </summary>
    public UIButton ToSoloBtn;
    /// <summary> おみくじを閉じる </summary>
    public UIButton OmikujiCloseBtn;
  //---参照---
    /// <summary> おみくじ表示オブジェクト </summary>
    private GameObject omikujiCard;
    /// <summary> おみくじ中身のImage </summary>
    private GameObject omikujiImg;
  //--その他---
  /// <summary> JSONデータ保持 </summary>
    private SoloJsonHolder Connector;

	// Use this for initialization
	void Start()
	{
		omikujiCard = GameObject.Find("Omikuji_Card");
		// GameObject.Find returns null when no object has that name, so a scene without
		// "Omikuji_Card" makes this line throw.
		omikujiImg = omikujiCard.transform.FindChild("omikuji_img").gameObject;
		Connector = GameObject.Find("JsonDataHolder").GetComponent<SoloJsonHolder>();
    }
	
	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>おみくじのアニメーションを再生する</summary>
	public void PlayOmikuji()
	{
		Animator anim = omikujiCard.GetComponent<Animator>();
        anim.Play("omikuji_bounce");        
    }

    public void OmikujiImgSet(JSONObject data)
    {
        //通信で受け取ったおみくじの結果でswitch文
        string res = data.GetString("message");
        string sw_str = string.Empty;
        // The five known results map in order to codes "01" to "05". Only "大吉" plays the distinct
        // "_02" sound effect; the other four play "_01".
        switch (res)
        {
            case "末吉":
                sw_str = "01";
				SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_OMIKUJI_01"));
                break;
            case "小吉":
                sw_str = "02";
				SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_OMIKUJI_01"));
                break;
            case "中吉":
                sw_str = "03";
				SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_OMIKUJI_01"));
                break;
            case "吉":
                sw_str = "04";
				SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_OMIKUJI_01"));
                break;
            case "大吉":
                sw_str = "05";
				SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_OMIKUJI_02"));
                break;
            default:
                // An unknown message plays no sound, but the empty code is still passed on and the
                // animation still plays.
                sw_str = string.Empty;
                break;
        }

        Connector.OmikujiImgReceiver(sw_str, omikujiImg);
        PlayOmikuji();      
    }
}
