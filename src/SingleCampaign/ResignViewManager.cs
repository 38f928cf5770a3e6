/*
 * Handles a resign prompt's two buttons: both play the same tap sound and hide this object, but
 * only the resign button first asks the controller to emit the resign fact.
 */
using UnityEngine;
using Gemini;

namespace SingleCampaign
{
    public class ResignViewManager : MonoBehaviour
    {
        public BehaviourController controller;

        void Start()
        {

        }

        void Update()
        {

        }

        public void ResignButton_OnClick()
        {
            SoundManager.Instance.PlaySE( SoundMapper.Solve( "SE_CS_tap_001" ) );
            controller.EmitResignFact();
            this.gameObject.SetActive( false );
        }

        public void CancelButton_OnClick()
        {
            SoundManager.Instance.PlaySE( SoundMapper.Solve( "SE_CS_tap_001" ) );
            this.gameObject.SetActive( false );
        }
    }
}
