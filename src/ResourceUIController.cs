/*
 * Drives the download screen. ResourceManagerInit finds the operator GameObject and subscribes
 * progress, finish and error handlers. These update a progress bar and percentage label, and show
 * a retry dialog on failure.
 */
using UnityEngine;
using Gemini;
using Aries.Common;

/* リソースの描画クラス */

public class ResourceUIController : MonoBehaviour 
{
	public UIProgressBar ProgressBar;
	public UILabel proNum;

	public GameObject ResourceUiRoot;
	private ResourceManageOperator resourceManageOperator;

	private bool isDownloadErrored = false;
	
	public void ResourceManagerInit()
	{
		this.isDownloadErrored = false;
		// Throws if no object with exactly this name exists yet, so the operator must be created
		// before this call.
		this.resourceManageOperator = GameObject.Find("ResourceManageOperator").GetComponent<ResourceManageOperator>();
		this.resourceManageOperator.AddOnFinishAction(this.ResourceManager_OnFinish);
		this.resourceManageOperator.AddOnProgressAction(this.ResourceManager_OnProgress);
		this.resourceManageOperator.AddOnErrorAction(this.ResourceManager_OnError);
	}
	
	public void StartResourceUI()
	{
		this.ResourceUiRoot.SetActive(true);
	}

	private void ResourceManager_OnProgress(double current, double all)
	{
		// For example, 30 of 120 gives 0.25, which the label shows as 25%.
		float prog = (float)current / (float)all;
		this.ProgressBar.value = prog;

		IndicatorContoroller(prog);
	}
	
	private void ResourceManager_OnFinish()
	{
		this.ProgressBar.value = 1.0f;
		this.proNum.text = "100%";
	}
	
	/// <summary>
	/// リソースの展開時にダウンロードが失敗した時
	/// </summary>
	private void ResourceManager_OnError(string error)
	{
		// Further errors from the same failed run are ignored until the dialog's retry resets the
		// flag, so one failure opens one dialog.
		if(this.isDownloadErrored)
		{
			return;
		}
		Debug.LogError(error);
		this.isDownloadErrored = true;
		this.resourceManageOperator.AbortDownloadProceccess();
		// Retry clears the flag before restarting the whole download.
		NativeDialogManager.Instance.CreateDefaultNetworkConnectionErrorDialog(true, ()=>{
			this.isDownloadErrored = false;
			this.resourceManageOperator.StartDownloadProceccess();
		});
	}

	void IndicatorContoroller(float progress)
	{
		// Truncates, so 0.999 shows as 99%; only the finish handler writes 100%.
		int num = (int)(progress*100);
		this.proNum.text = string.Format("準備中 " + num.ToString() + "%");
	}
}
