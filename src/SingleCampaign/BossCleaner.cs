/*
 * When its object is destroyed, finds the renderer at a fixed child path under it and destroys the
 * main texture of each of that renderer's materials.
 */
using UnityEngine;

namespace SingleCampaign {
	public class BossCleaner : MonoBehaviour {
		void Start () {
		}
		void Update () {
		}

		void OnDestroy () {
			cleanBossTexture();

		}

		private void cleanBossTexture(){
				var targetTransform = this.transform.FindChild ("Character/AppearBoss/boss");
				Renderer bossRenderer = targetTransform.gameObject.GetComponent<Renderer> ();
				if (bossRenderer == null) {
						return;
				}
				for (int i = 0; i < bossRenderer.materials.Length; i++) {
						// Passing true for allowDestroyingAssets lets the texture be removed even
						// when it is an asset.
						DestroyImmediate (bossRenderer.materials [i].mainTexture, true);
				}
				
		}
	}
}
