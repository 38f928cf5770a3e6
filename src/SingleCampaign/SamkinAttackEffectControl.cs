/*
 * Holds a flag for whether the damage effect has played, reset in Awake.
 */
using UnityEngine;

namespace SingleCampaign {
	public class SamkinAttackEffectControl : MonoBehaviour {
		public bool	IsDamageEffectPlayed;

		void Awake () {
			this.IsDamageEffectPlayed = false;
		}
	}
}
