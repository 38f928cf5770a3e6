/*
 * Counts of three treasure kinds. The counts can be set directly or from JSON, and ToString writes
 * them back out as JSON. Passing a null JSONObject makes the base Update assign nothing.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class ObtainedItems : JsonBasedModel
	{
		public const string STORAGE_KEY_NAME = "obtained_items";

		public int num_bronze_treasure;
		public int num_silver_treasure;
		public int num_gold_treasure;


		/// <summary>
		/// Because no name is recorded, HasField is false for every counter, and merging from this
		/// instance copies nothing.
		/// </summary>
		public ObtainedItems()
		: base((JSONObject)null)
		{
			this.num_bronze_treasure = 0;
			this.num_silver_treasure = 0;
			this.num_gold_treasure = 0;
		}


		public ObtainedItems(int num_bronze_treasure, int num_silver_treasure, int num_gold_treasure)
		: base((JSONObject)null)
		{
			this.num_bronze_treasure = num_bronze_treasure;
			this.num_silver_treasure = num_silver_treasure;
			this.num_gold_treasure = num_gold_treasure;
		}


		public ObtainedItems(ObtainedItems obtainedRewards)
		: base((JSONObject)null)
		{
			this.num_bronze_treasure = obtainedRewards.num_bronze_treasure;
			this.num_silver_treasure = obtainedRewards.num_silver_treasure;
			this.num_gold_treasure = obtainedRewards.num_gold_treasure;
		}


		public ObtainedItems(JSONObject obtainedRewardsObj)
		: base(obtainedRewardsObj)
		{
		}


		/// <summary>
		/// Null gives false; otherwise all three counts must be equal.
		/// </summary>
		public bool IsSameAs(ObtainedItems obtainedItems) {
			if( obtainedItems == null ) {
				return false;
			}
			if( 	num_bronze_treasure != obtainedItems.num_bronze_treasure
				|| 	num_silver_treasure != obtainedItems.num_silver_treasure
				|| 	num_gold_treasure != obtainedItems.num_gold_treasure ) {
				return false;
			}
			return true;
		}


		/// <summary>
		/// Uses the field names as keys, so the JSON constructor can read the output back once it
		/// is parsed.
		/// </summary>
		public override string ToString()
		{
			var json = new JSONObject();
			json.Add("num_bronze_treasure", new JSONValue(num_bronze_treasure));
			json.Add("num_silver_treasure", new JSONValue(num_silver_treasure));
			json.Add("num_gold_treasure", new JSONValue(num_gold_treasure));
			return json.ToString();
		}
	}
}
