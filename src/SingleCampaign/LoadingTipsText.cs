/*
 * Shows a loading tip: a given URL-escaped string decoded, or otherwise a random entry from
 * TipsTexts with each literal "\n" sequence turned into a newline. When neither is available the
 * label keeps its text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SingleCampaign
{
	public class LoadingTipsText : MonoBehaviour
	{
		public string[] TipsTexts;
		public Text LabelText;

		// Use this for initialization
		private void Start()
		{

		}

		public void SetTips(string _tips)
		{
			//指定があればそれを表示する
			if (!string.IsNullOrEmpty(_tips))
			{
				LabelText.text = WWW.UnEscapeURL(_tips);
				return;
			}

			if (TipsTexts.Length <= 0)
			{
				return;
			}

			// The integer form of Random.Range excludes its maximum, so any index from 0 to Length
			// - 1 can be picked.
			LabelText.text = TipsTexts[Random.Range(0, TipsTexts.Length)].Replace("\\n", System.Environment.NewLine);
		}

		// Update is called once per frame
		private void Update()
		{

		}
	}
}
