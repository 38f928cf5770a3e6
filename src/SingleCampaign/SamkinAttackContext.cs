/*
 * Plain holder for a card attack's animation name, duration, start callback and completion
 * callback.
 */
using UnityEngine;

namespace SingleCampaign {
	public class SamkinAttackContext {
		public string CardAttackAnimation { get; set; }
		public float CardAttackDuration { get; set; }
		public System.Action CardAttackStarter { get; set; }
		public System.Action CardAttackOnComplete { get; set; }
	}
}
