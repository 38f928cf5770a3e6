/*
 * Hides its own game object three seconds after its Start runs, using a coroutine; the object is
 * deactivated, not destroyed.
 */
using UnityEngine;
using System.Collections;

namespace SingleCampaign {
        public class PopupCleanupManager : MonoBehaviour {
                private const float CLOSE_DELAY_TIME = 3.0f;

                void Start () {
                        StartCoroutine (this.closePopupDelay ());
                }
	
                private IEnumerator closePopupDelay () {
                        yield return new WaitForSeconds (CLOSE_DELAY_TIME);
                        this.gameObject.SetActive(false);
                }
        }
}
