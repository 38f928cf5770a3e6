using System.Collections.Generic;
using SingleCampaign.Structure;

namespace SingleCampaign {
    /// <summary>
    /// Tracks only SKILL_LOCK statuses; other effects are ignored.
    /// </summary>
    public class ParalysisStateAction : DefaultStateAction {
        public ParalysisStateAction() {

        }

        protected override void updateStatus(ref Dictionary<double, StateActionSubject> targetSubjectDictionary, double dataId, StatusInfo status) {
            if (status.status_effect != STATUS_EFFECT.SKILL_LOCK) {
                return;
            }
            base.updateStatus(ref targetSubjectDictionary, dataId, status);
        }
    }
}
