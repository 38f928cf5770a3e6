/*
 * Tracks confusion on members and enemies, using the shared status logic of DefaultStateAction for
 * CONFUSION statuses only.
 */
using System.Collections.Generic;
using SingleCampaign.Structure;

namespace SingleCampaign {
    /// <summary>
    /// 混乱
    /// </summary>
    public class ConfusionStateAction : DefaultStateAction {
        public ConfusionStateAction() {
        }

        protected override void updateStatus(ref Dictionary<double, StateActionSubject> targetSubjectDictionary, double dataId, StatusInfo status) {
            // Other effects return early, so they neither notify listeners nor change
            // LatestStatus.
            if (status.status_effect != STATUS_EFFECT.CONFUSION) {
                return;
            }
            base.updateStatus(ref targetSubjectDictionary,dataId,status);
        }
    }
}
