/*
 * Holds the per-entry values for one art button: ArtsButtonsGenerate fills it from artsData and
 * ArtSelector reads it to fill the detail popup. The instance on the popup keeps only the selected
 * id and name, which ArtStart then sends to the connector.
 */
using UnityEngine;

public class ArtParam : MonoBehaviour
{
    /// <summary>
    /// Passed to ArtActionReceiver by ArtStart once it has been copied to the popup's instance.
    /// </summary>
    private string artMstId;
    private string artName;
    /// <summary>
    /// When true, ArtSelector shows the used text and hides the start button.
    /// </summary>
    private bool isGuildAlreadyUsed;
    private string artDescription;
    private string artRange;
    private string artImg;
    private int artDuration;
    /// <summary>
    /// ArtSelector divides it by 1000, so it is treated as milliseconds.
    /// </summary>
    private int artLeadTime;
    private Boomlagoon.JSON.JSONObject artData;


    /// <summary>
    /// ArtのIDを取得または設定
    /// </summary>
    public string ArtMstId
    {
        get { return this.artMstId; }
        set { this.artMstId = value; }
    }

    /// <summary>
    /// Art名を取得または設定
    /// </summary>
    public string ArtName
    {
        get { return this.artName; }
        set { this.artName = value; }
    }

    /// <summary>
    /// ギルド内で使われたかどうかを取得または設定
    /// </summary>
    public bool IsGuildAlreadyUsed
    {
        get { return this.isGuildAlreadyUsed; }
        set { this.isGuildAlreadyUsed = value; }
    }
    /// <summary>
    /// Artのデータを取得または設定
    /// </summary>
    public Boomlagoon.JSON.JSONObject ArtData
    {
        get { return this.artData; }
        set { this.artData = value; }
    }


    /// <summary>
    /// Artの説明を取得または設定
    /// </summary>
    public string ArtDescription
    {
        get { return this.artDescription; }
        set { this.artDescription = value; }
    }

    /// <summary>
    /// ArtのLeadtimeを取得または設定
    /// </summary>
    public int ArtLeadTime
    {
        get { return this.artLeadTime; }
        set { this.artLeadTime = value; }
    }

    /// <summary>
    /// Art 効果範囲を取得または設定
    /// </summary>
    public string ArtRange
    {
        get { return this.artRange; }
        set { this.artRange = value; }
    }

    /// <summary>
    /// Artの発動持続時間を取得または設定
    /// </summary>
    public int ArtDuration
    {
        get { return this.artDuration; }
        set { this.artDuration = value; }
    }

    /// <summary>
    /// Artの画像パスを取得または設定
    /// </summary>
    public string ArtImg
    {
        get { return this.artImg; }
        set { this.artImg = value; }
    }
}
