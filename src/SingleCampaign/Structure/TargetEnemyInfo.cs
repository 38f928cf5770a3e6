/*
 * Target map that also carries a storage key name.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class TargetEnemyInfo : TargetInfo
	{
		public const string STORAGE_KEY_NAME = @"enemy_target";
	}
}
