/*
 * Tracks raised or lowered SP recovery for members and works out the adjusted SP regain. Only
 * SP_RECOVERY_INERTVAL_UP and _DOWN statuses reach the shared update logic, and
 * GetProcessedMySpRegain shifts sp_regain by the latest status value.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SingleCampaign.Structure;

namespace SingleCampaign {
    /// <summary>
    /// SP状態異常監視クラス
    ///　プレイヤー本人のSP増減状態異常状態を監視させる。まだ敵には使用しない
    /// </summary>
    public class SpSpeedStateAction : DefaultStateAction {
        public SpSpeedStateAction() {

        }

        protected override void updateStatus(ref Dictionary<double, StateActionSubject> targetSubjectDictionary, double dataId, StatusInfo status) {
            if (status.status_effect != STATUS_EFFECT.SP_RECOVERY_INERTVAL_UP &&
                status.status_effect != STATUS_EFFECT.SP_RECOVERY_INERTVAL_DOWN) {
                return;
            }

            base.updateStatus(ref targetSubjectDictionary, dataId, status);
        }

        /// <summary>
        /// Registering enemy listeners is a compile error on this type and throws if reached
        /// through a base reference; the inherited Apply methods still record enemy statuses from
        /// facts.
        /// </summary>
        [Obsolete("SpSpeedStateAction is not implement to enemies.", true)]
        public override void AddEnemyEventListener(double usolo_battle_enemy_data_id, IAbnormalStateEventListener listener) {
            throw new NotImplementedException("SP速度上下の状態異常は敵には適応出来ません");
        }

        public bool HasMyStateAction(double usolo_battle_user_data_id) {
            if (this.memberSubjects == null) {
                return false;
            }

            return this.memberSubjects.ContainsKey(usolo_battle_user_data_id);
        }

        public double GetProcessedMySpRegain(MemberInfo targetMember) {
            // A null member gives -1 rather than a regain value.
            if (targetMember == null) {
                Debug.Log("GetProcessedMySpRegainError: targetMember is null");
                return -1;
            }

            // With no subject or no active status, the member's own sp_regain is returned.
            if (!HasMyStateAction(targetMember.usolo_battle_user_data_id)) {
                return targetMember.sp_regain;
            }

            StateActionSubject targetMemberSP = this.memberSubjects[targetMember.usolo_battle_user_data_id];
            if (targetMemberSP.LatestStatus == null) {
                return targetMember.sp_regain;
            }

            // Example: sp_regain 4 with a DOWN value of 1.5 gives 2.5, and UP gives 5.5; nothing
            // clamps the result.
            if (targetMemberSP.LatestStatus.status_effect == STATUS_EFFECT.SP_RECOVERY_INERTVAL_DOWN) {
                return targetMember.sp_regain - targetMemberSP.LatestStatus.value;
            } else if (targetMemberSP.LatestStatus.status_effect == STATUS_EFFECT.SP_RECOVERY_INERTVAL_UP) {
                return targetMember.sp_regain + targetMemberSP.LatestStatus.value;
            }
            return targetMember.sp_regain;
        }
    }
}
