/*
 * Controls the boss panel of the battle status area: the HP bar fill, the boss icon loaded from
 * persistent storage, the attribute sprite, and the art ready and start buttons. Each art method
 * plays an animator state and sets both flags and both button enables together, so at most one of
 * IsArtReady and IsArtStart is true at a time. EnableArtButtons restores the button enables from
 * those flags after DisableArtButtons has turned them off.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Gemini;
using Aries.FileManager;
using Aries.Util;

public class GvcBossHpGage : MonoBehaviour
{
	#region Public Fields

	//戦況欄HPゲージ種族アイコン属性アイコン
	public const int BOSS_ATTRIBUTE_FIRE = 1;
	public const int BOSS_ATTRIBUTE_WATER = 2;
	public const int BOSS_ATTRIBUTE_WIND = 3;

	//戦況欄HPゲージUI、ゲージ画像、アイコン画像、属性画像
	public Animator GvcBossHpBar;
	public Image ImageBossIcon;
	public Image ImageBossAttribute;
	public Image ImageBossHpBar;

	public Button ArtReadyButton;
	public Button ArtStartButton;

	/// <summary>
	/// Set true once icon handling finishes, either because the file was missing or because the
	/// texture was assigned.
	/// </summary>
	public bool IsLoadedEnemyIcon;
	#endregion Public

	#region Serialize Fields
	[SerializeField] private bool isArtReady = false;
	[SerializeField] private bool isArtStart = false;
	#endregion Serialize

	#region Propertys

	public bool IsArtReady {
		get {
			return isArtReady;
		}
	}

	public bool IsArtStart {
		get {
			return isArtStart;
		}
	}

	#endregion Propertys

	// Use this for initialization
	void Start()
	{
		// The bar starts empty until UpdateHpBar is called.
		ImageBossHpBar.fillAmount = 0f;
	}

	// Update is called once per frame
	void Update()
	{
	}

	public void SetBossIcon(string filePath)
	{

		// Backslashes are stripped before the path is mapped under the persistent data path, for
		// example "boss\/icon.png" becomes "boss/icon.png".
		filePath = filePath.Replace("\\", string.Empty);
		filePath = FileManager.GetPersistentDataPath(StringUtil.CorrectDirectorySeparator(filePath));
		// A missing file hides the icon and marks it as loaded, while the load below is still
		// started.
		if (!FileManager.IsFileExists(filePath))
		{
			ImageBossIcon.gameObject.SetActive(false);
			IsLoadedEnemyIcon = true;
		}

		StartCoroutine(getBossIconImage(filePath, (www) =>
		{
			Texture2D tex = www.texture;
			Sprite sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.up);

			ImageBossIcon.sprite = sprite;
			IsLoadedEnemyIcon = true;
		}));
	}

	IEnumerator getBossIconImage(string path, System.Action<WWW> action)
	{
		path = "file://" + path;
		string host = GlobalDefine.GetApiServerDomain();
		var client = new WWWClient(host, string.Empty, string.Empty);
		using (var _container = client.CreateContainer(path, true))
		{
			yield return StartCoroutine(_container.WaitForResponse());
			action(_container.GetWWW());
		}
	}

	public void SetBossAttribute(int attribute)
	{
		string attributeName = string.Empty;

		// Values 1, 2 and 3 map to the three atlas sprite names; any other value passes an empty
		// name to the lookup.
		if (attribute == BOSS_ATTRIBUTE_FIRE)
			attributeName = "GvcBossAttribute01";
		else if (attribute == BOSS_ATTRIBUTE_WATER)
			attributeName = "GvcBossAttribute02";
		else if (attribute == 3)
			attributeName = "GvcBossAttribute03";

		Sprite attributeSprite = ImageUtil.GetSprite("Image/uguiAtlas/gvc", attributeName);

		ImageBossAttribute.sprite = attributeSprite;
	}

	public void UpdateHpBar(long currentHp, long maxHp)
	{
		// Fill is the HP ratio, for example 2500 of 10000 gives 0.25. A max of zero or less leaves
		// the bar empty rather than dividing by it.
		float rate = 0f;
		if (maxHp > 0)
		{
			rate = (float)currentHp / (float)maxHp;
		}

		ImageBossHpBar.fillAmount = rate;
	}

	public void ResetArt()
	{
		GvcBossHpBar.Play("GvcBossLifeBase");

		isArtReady = false;
		ArtReadyButton.enabled = false;

		isArtStart = false;
		ArtStartButton.enabled = false;
	}

	public void StartArtReady()
	{
		GvcBossHpBar.Play("ArtReadyOn");

		isArtReady = true;
		ArtReadyButton.enabled = true;

		isArtStart = false;
		ArtStartButton.enabled = false;
	}

	public void StopArtReady()
	{
		GvcBossHpBar.Play("ArtReadyOff");

		isArtReady = false;
		ArtReadyButton.enabled = false;

		isArtStart = false;
		ArtStartButton.enabled = false;

	}

	public void StartArt()
	{
		GvcBossHpBar.Play("ArtStart");

		isArtReady = false;
		ArtReadyButton.enabled = false;

		isArtStart = true;
		ArtStartButton.enabled = true;
	}

	public void StopArt()
	{
		GvcBossHpBar.Play("ArtStop");

		isArtReady = false;
		ArtReadyButton.enabled = false;

		isArtStart = false;
		ArtStartButton.enabled = false;
	}

	public void HideInfo()
	{
		ResetArt();
		ImageBossHpBar.gameObject.SetActive(false);
		ImageBossIcon.gameObject.SetActive(false);
		ImageBossAttribute.gameObject.SetActive(false);
	}

	public void ReleaseInfo() {
		ImageBossHpBar.gameObject.SetActive(true);
		ImageBossIcon.gameObject.SetActive(true);
		ImageBossAttribute.gameObject.SetActive(true);
	}

	public void DisableArtButtons()
	{
		ArtReadyButton.enabled = false;
		ArtStartButton.enabled = false;
	}

	public void EnableArtButtons()
	{
		// Both buttons are disabled first, so only the ones whose flag is set come back on.
		DisableArtButtons();

		if (isArtReady)
			ArtReadyButton.enabled = true;

		if (isArtStart)
			ArtStartButton.enabled = true;
	}
}
