/*
 * Accepts only ids strictly above the last stored one. The caller must store an accepted id with
 * UpdateSequenceId.
 */
namespace SingleCampaign.Structure
{
	public class UsoloSequenceRevisionChecker
	{
		private double sequenceId;


		public UsoloSequenceRevisionChecker()
		{
			this.sequenceId = -1;
		}


		/// <summary>
		/// The start value is -1, so 0 is valid first. After storing 5, an id of 5 is rejected and
		/// 6 is accepted.
		/// </summary>
		public bool IsValidSequence(double id)
		{
			return sequenceId < id;
		}


		public void UpdateSequenceId(double id)
		{
			this.sequenceId = id;
		}
	}
}
