using UnityEngine;

namespace SingleCampaign {
	public class SamkinAttackEffect : MonoBehaviour {
		public System.Action<GameObject> OnDamage;

		// Use this for initialization
		void Start () {
		
		}

		// Update is called once per frame
		void Update () {
		
		}

		/// <summary>
		/// Passes its own GameObject so the handler knows which effect hit.
		/// </summary>
		public void InvokeDamage () {
			if ( OnDamage != null ) OnDamage( this.gameObject );
		}
	}
}
