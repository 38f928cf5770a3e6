/*
 * Adds IsLastCardAttack to an enemy. It is a property, not a field, so JSON and Merge never set
 * it; only the copy constructors do.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class SamkinCardAttackEnemyInfo : EnemyInfo
	{
		public SamkinCardAttackEnemyInfo(JSONObject enemyInfo)
		: base(enemyInfo)
		{ }


		public SamkinCardAttackEnemyInfo(EnemyInfo baseModel)
		:	base(baseModel)
		{
			this.IsLastCardAttack = false;
		}


		/// <summary>
		/// The cast selects the EnemyInfo base constructor; the flag is then copied by hand.
		/// </summary>
		public SamkinCardAttackEnemyInfo(SamkinCardAttackEnemyInfo baseModel)
		:	base((EnemyInfo)baseModel)
		{
			this.IsLastCardAttack = baseModel.IsLastCardAttack;
		}
		
		
		public bool IsLastCardAttack { get; set; }
	}
}
