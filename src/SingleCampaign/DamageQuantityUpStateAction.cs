/*
 * Tracks damage-increase statuses, passing only ATTACK_DAMAGE_UP to the shared member and enemy
 * handling of DefaultStateAction.
 */
using System.Collections.Generic;
using SingleCampaign.Structure;

namespace SingleCampaign {
    /// <summary>
    /// ダメージ量増
    /// </summary>
    public class DamageQuantityUpStateAction : DefaultStateAction {
        public DamageQuantityUpStateAction() {
        }

        protected override void updateStatus(ref Dictionary<double, StateActionSubject> targetSubjectDictionary, double dataId, StatusInfo status) {
            // Other effects return here, so facts about them leave this instance's subjects as
            // they were.
            if (status.status_effect != STATUS_EFFECT.ATTACK_DAMAGE_UP) {
                return;
            }

            base.updateStatus(ref targetSubjectDictionary, dataId, status);
        }
    }
}
