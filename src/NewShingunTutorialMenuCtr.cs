/*
 * Shows the battle header's money, experience and wave counters, and the full-screen loading
 * overlay. Each Renew method replaces the text with the given number rather than adding to it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewShingunTutorialMenuCtr : MonoBehaviour
{
    public Text txtMoney;
    public Text txtExp;

    public Text txtWaveNumerator;
    public Text txtWaveDenominator;

    public GameObject ObjLoding;

    /// <summary>
    /// Start Method
    /// </summary>
    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Update Method
    /// </summary>
    private void Update()
    {

    }

    /// <summary>
    /// Reset Method
    /// </summary>
    private void Init()
    {
        HeaderTextExpRenew();
        HeaderTextMoneyRenew();
        // Starts at zero money and zero experience; the denominator comes first, so this shows
        // wave 1 of 2.
        HeaderWaveRenew(2,1);
    }

    /// <summary>
    /// 画面表示依存のお金算出
    /// </summary>
    public void HeaderTextMoneyRenew(int setMoney = 0)
    {
        txtMoney.text = (string.Empty + setMoney);
    }

    /// <summary>
    /// 画面表示依存の経験値算出
    /// </summary>
    public void HeaderTextExpRenew(int setExp = 0)
    {
        txtExp.text = (string.Empty + setExp);
    }

    /// <summary>
    /// ウェーブ情報反映
    /// </summary>
    public void HeaderWaveRenew(int waveDeno = 0, int waveNum = 0)
    {
        // The first argument is the total number of waves and the second the current one.
        txtWaveDenominator.text = (string.Empty + waveDeno);
        txtWaveNumerator.text = (string.Empty + waveNum);
    }

    /// <summary>
    /// 画面全表示のLoading表示コントロール
    /// </summary>
    public void LoadingDispCtr(bool isDisp = true)
    {
        ObjLoding.SetActive(isDisp);
    }

}
