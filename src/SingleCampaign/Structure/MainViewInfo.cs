/*
 * Reads the main view from JSON. The base constructor fills user and battle, then
 * battle.drop_rarities is turned into numeric pairs. Example: "3": 10 stores 3 → 10, and keys that
 * do not parse are skipped.
 */
namespace SingleCampaign.Structure
{
	using System.Collections.Generic;
	
	using Boomlagoon.JSON;
	
	public class MainViewInfo : JsonBasedModel
	{
		public MyUserInfo     user;
		public BattleInfo     battle;
		public Dictionary<double, double> DropObjectCounts;
		
		
		public MainViewInfo(JSONObject mainViewInfoObj)
		:	base(mainViewInfoObj)
		{
			var dropRarityObj = mainViewInfoObj.GetObject("battle").GetObject("drop_rarities");
			if( dropRarityObj != null ) {
				DropObjectCounts = new Dictionary<double, double>();
				foreach( var pair in dropRarityObj.values ) {
					double key = -1;
					if( double.TryParse(pair.Key, out key) ) {
						DropObjectCounts.Add(key, pair.Value.Number);
					}
				}
			}
		}
	}
}
