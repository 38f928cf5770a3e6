/*
 * Holds references to the UI elements of one player's info panel, which InfoPanelManager fills in.
 * Its only behaviour switches between the SP display and the CPU label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SingleCampaign
{
	public class InfoPanel : MonoBehaviour
	{
		public Text NameText;
		public Image JobImage;
		public Text HpText;
		public GameObject SpContainer;
		public Text SpText;

		public GameObject CpuLabelContainer;

		//攻撃用
		public Image AttackStatusIcon;
		public Text AttackValueText;
		public Text AttackPerText;

		//防御用
		public Image DefenceStatusIcon;
		public Text DefenceValueText;
		public Text DefencePerText;

		/// <summary>
		/// Filled in the order of the member's attack cards, and icons without a matching card stay
		/// hidden.
		/// </summary>
		public Image[] ZenryokuKaihouIcon;//全力開放ステータスアイコン

		// Use this for initialization
		private void Start()
		{

		}

		// Update is called once per frame
		private void Update()
		{

		}

		/// <summary>
		/// The SP block and the CPU label are mutually exclusive: a CPU user shows the label and no
		/// SP.
		/// </summary>
		public void SetIsCpuUser(bool isCpu)
		{
			SpContainer.SetActive(!isCpu);
			CpuLabelContainer.SetActive(isCpu);
		}
	}
}
