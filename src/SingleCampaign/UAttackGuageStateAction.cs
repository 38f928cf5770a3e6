/*
 * Limits the default status handling to two status effect codes. Only statuses 40 and 41 reach the
 * base update; all other statuses are ignored.
 */
using System;
using System.Collections.Generic;
using SingleCampaign.Structure;
using Jitai.TimeSignal;

namespace SingleCampaign
{
    public class UAttackGuageStateAction : DefaultStateAction
    {
        public UAttackGuageStateAction() : base() { }

        protected override void updateStatus(ref Dictionary<double, StateActionSubject> targetSubjectDictionary, double dataId, StatusInfo status)
        {
            if (status.status_effect != 41 &&
                status.status_effect != 40)
                return;

            base.updateStatus(ref targetSubjectDictionary, dataId, status);
        }

        /// <summary>
        /// Marked obsolete as an error, so a direct call on this type will not compile. A call made
        /// through the base type still reaches this override and throws.
        /// </summary>
        [Obsolete("UAttackGuageStateAction is not implement to enemies.", true)]
        public override void AddEnemyEventListener(
            double usolo_battle_enemy_data_id,
            IAbnormalStateEventListener listener)
        {
            throw new NotImplementedException("全力解放ゲージ速度上下の状態異常は敵には適応出来ません");
        }
    }
}
