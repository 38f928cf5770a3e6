/*
 * Tracks damage-reduction statuses, passing only ATTACK_DAMAGE_DOWN to the shared member and enemy
 * handling of DefaultStateAction.
 */
using System.Collections.Generic;
using SingleCampaign.Structure;

namespace SingleCampaign {
    /// <summary>
    /// ダメージ量カット
    /// </summary>
    public class DamageQuantityCutStateAction : DefaultStateAction {
        public DamageQuantityCutStateAction() {
        }

        protected override void updateStatus(ref Dictionary<double, StateActionSubject> targetSubjectDictionary, double dataId, StatusInfo status) {
            // Every other effect is filtered out before any subject is created or updated.
            if (status.status_effect != STATUS_EFFECT.ATTACK_DAMAGE_DOWN) {
                return;
            }

            base.updateStatus(ref targetSubjectDictionary,dataId, status);
        }
    }
}
