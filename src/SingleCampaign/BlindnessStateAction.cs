/*
 * Tracks blindness on members and enemies, using the shared status logic of DefaultStateAction for
 * BLIND statuses only.
 */
using System.Collections.Generic;
using SingleCampaign.Structure;

namespace SingleCampaign {
    /// <summary>
    /// 暗闇
    /// 
    /// </summary>
    public class BlindnessStateAction : DefaultStateAction {
        public BlindnessStateAction() {

        }

        protected override void updateStatus(ref Dictionary<double, StateActionSubject> targetSubjectDictionary, double dataId, StatusInfo status) {
            // Statuses with other effects are ignored and leave subjects unchanged.
            if (status.status_effect != STATUS_EFFECT.BLIND) {
                return;
            }
            base.updateStatus(ref targetSubjectDictionary,dataId,status);
        }
    }
}
