/*
 * Tracks action-interval changes and turns them into the intervals the battle uses. Only statuses
 * that raise or lower an action interval reach the shared update logic. The getters read a
 * combatant's base interval from UsoloDataStore and shift it by the latest status value. Each
 * getter runs EventTimer_OnTick first, so that expired statuses are cleared before the value is
 * read and a caller needs only one call, with no listener.
 */
using System;
using System.Collections.Generic;
using SingleCampaign.Structure;
using UnityEngine;

namespace SingleCampaign {
    public class ActionSpeedStateAction : DefaultStateAction {
        public ActionSpeedStateAction() {}

        /// <summary>
        /// Any other effect is dropped before it reaches the shared logic, so facts about other
        /// effects leave these subjects as they were.
        /// </summary>
        protected override void updateStatus(ref Dictionary<double, StateActionSubject> targetSubjectDictionary, double dataId, StatusInfo status) {
            if (status.status_effect != STATUS_EFFECT.ENEMY_ACTION_INTERVAL_UP &&
                status.status_effect != STATUS_EFFECT.ENEMY_ACTION_INTERVAL_DOWN) {
                return;
            }

            base.updateStatus(ref targetSubjectDictionary, dataId, status);
        }





        public bool HasTargetEnemyAction(double targetEnemyid) {
            if (enemySubjects == null) {
                return false;
            }
            return enemySubjects.ContainsKey(targetEnemyid);
        }

        /// <summary>
        /// このメソッド１つ呼び出すだけで敵の状態異常効果を反映して使用出来ます。（StateActionManagerがObserverになる必要はありません。）
        /// </summary>
        /// <param name="usolo_battle_enemy_data_id"></param>
        /// <param name="defaultValue"></param>
        public double GetProsessedEnemyActionInterval(double usolo_battle_enemy_data_id,double defaultValue){
            // Ticking first also sends OnRelease to the listeners of any status whose duration has
            // passed, as a side effect of this getter.
            this.EventTimer_OnTick();

            var activeEnemies =UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>();
            if ( activeEnemies == null ) {
                Debug.LogError("ActiveEnemiesInfo is null");
                return defaultValue;
            }

            // Active enemies are keyed by int, so the double id is truncated. An id missing from
            // the store logs an error and gives back the caller's default.
            if (activeEnemies.active_enemies == null || !activeEnemies.active_enemies.ContainsKey((int)usolo_battle_enemy_data_id)) {
                Debug.LogError("usolo_battle_enemy_data_id["+usolo_battle_enemy_data_id+"]がactive_enemiesにいません");
                return defaultValue;
            }

            var targetEnemy = activeEnemies.active_enemies[(int)usolo_battle_enemy_data_id];

            // An enemy never seen in a fact or a listener registration has no subject here, so it
            // also falls back to the default instead of its base interval.
            if (!HasTargetEnemyAction(usolo_battle_enemy_data_id)) {
                Debug.LogError("usolo_battle_enemy_data_id["+usolo_battle_enemy_data_id+"]がthis.enemySubjectsにありません");
                return defaultValue;
            }

            var memberSub = this.enemySubjects[usolo_battle_enemy_data_id];

            // With no active status, the enemy's own interval is returned, not defaultValue.
            if (memberSub.LatestStatus == null) {
                return targetEnemy.action_interval;
            }

            // Example: action_interval 10 with an UP value of 3 gives 13, and DOWN gives 7. No
            // lower bound is applied, so a large DOWN value can give zero or less.
            if (memberSub.LatestStatus.status_effect == STATUS_EFFECT.ENEMY_ACTION_INTERVAL_UP) {
                return targetEnemy.action_interval + memberSub.LatestStatus.value;
            }

            if (memberSub.LatestStatus.status_effect == STATUS_EFFECT.ENEMY_ACTION_INTERVAL_DOWN) {
                return targetEnemy.action_interval - memberSub.LatestStatus.value;
            }

            return targetEnemy.action_interval;
        }

        /// <summary>
        /// mebmerサブジェクトから指定usolo_battle_user_data_idのサブジェクトのキャッチが出来るか否か
        /// </summary>
        /// <param name="usolo_battle_user_data_id"></param>
        public bool HasTargetMemberStateAction(double usolo_battle_user_data_id) {
            // True only when the member is in ActiveMembersInfo and also has a subject here.
            var activeMembers = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if ( activeMembers == null ) {
                return false;
            }

            if ( !activeMembers.HasMember(usolo_battle_user_data_id)){
                return false;
            }

            if (this.memberSubjects == null) {
                return false;
            }

            return this.memberSubjects.ContainsKey(usolo_battle_user_data_id);
        }

        /// <summary>
        /// 指定したプレイヤー（メンバー）のスキル発動間隔を取得
        /// </summary>
        /// <param name="usolo_battle_user_data_id"></param>
        public double GetProcessedMemberSkillActionInterval(double usolo_battle_user_data_id, double defaultValue) {
            this.EventTimer_OnTick();

            var activeMembers = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if ( activeMembers == null ) {
                Debug.LogError("GetProcessedMemberSkillActionInterval Error: ActiveMembersInfoがnullです");
                return defaultValue;
            }

            if ( !activeMembers.HasMember(usolo_battle_user_data_id)){
                Debug.LogError("GetProcessedMemberSkillActionInterval Error: usolo_battle_user_data_id"+usolo_battle_user_data_id+"のMemberデータはありませんでした");
                return defaultValue;
            }

            // full_players is indexed by the double id directly, unlike the int-keyed enemy map.
            MemberInfo targetMember = activeMembers.full_players[usolo_battle_user_data_id];

            // Unlike the enemy getter, every case without a skill-interval status returns
            // defaultValue, not the member's auto_action_interval.
            if (this.memberSubjects != null &&
                this.memberSubjects.ContainsKey(usolo_battle_user_data_id) &&
                this.memberSubjects[usolo_battle_user_data_id].LatestStatus != null) {

                if (this.memberSubjects[usolo_battle_user_data_id].LatestStatus.status_effect ==STATUS_EFFECT.SKILL_ACTION_INTERVAL_UP ||
                    this.memberSubjects[usolo_battle_user_data_id].LatestStatus.status_effect==STATUS_EFFECT.SKILL_ACTION_INTERVAL_DOWN){
                    StateActionSubject targetMemberSub = this.memberSubjects[usolo_battle_user_data_id];
                    // Example: auto_action_interval 8 with an UP value of 2 gives 10, and DOWN
                    // gives 6.
                    if (targetMemberSub.LatestStatus.status_effect == STATUS_EFFECT.SKILL_ACTION_INTERVAL_UP) {
                        return targetMember.auto_action_interval + targetMemberSub.LatestStatus.value;
                    }

                    if (targetMemberSub.LatestStatus.status_effect == STATUS_EFFECT.SKILL_ACTION_INTERVAL_DOWN) {
                        return targetMember.auto_action_interval - targetMemberSub.LatestStatus.value;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// mebmerサブジェクトから自分のサブジェクトのキャッチが出来るか否か
        /// </summary>
        public bool HasMyStateAction() {
            // False when MainViewInfo or its user is missing, or when the user's id has no subject
            // yet.
            var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            if (mainViewInfo == null) {
                return false;
            }

            MyUserInfo myInfo = mainViewInfo.user;

            if ( myInfo == null){
                return false;
            }

            if (this.memberSubjects == null) {
                return false;
            }

            return this.memberSubjects.ContainsKey((double)(myInfo.usolo_battle_user_data_id));
        }

        /// <summary>
        /// Returns 5 on each lookup failure, which matches the lower bound put on every computed
        /// result below.
        /// </summary>
        public double GetProcessedMySkillActionInterval(double usolo_battle_skill_data_id) {

            this.EventTimer_OnTick();

            MainViewInfo mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            if (mainViewInfo == null) {
                Debug.LogError("GetProcessedSkillActionInterval Error: MyInfoがMainViewInfoの中に見つかりませんでした。1");
                return 5;
            }
            MyUserInfo myInfo = mainViewInfo.user;
            if (myInfo == null) {
                Debug.LogError("GetProcessedSkillActionInterval Error: MyInfoがMainViewInfoの中に見つかりませんでした。2");
                return 5;
            }
            SkillInfo targetSkill = null;
            // There is no break, so if several skills share the id, the last one is used.
            foreach (SkillInfo skill in myInfo.skills) {
                if (skill.usolo_battle_skill_data_id == usolo_battle_skill_data_id) {
                    targetSkill = skill;
                }
            }

            if (targetSkill == null) {
                Debug.LogError("GetProcessedSkillActionInterval Error: "+usolo_battle_skill_data_id+"というusolo_battle_skill_data_idのスキルは見つかりませんでした");
                return 5;
            }

            double value;
            // The user's id must already have a subject, as HasMyStateAction checks; otherwise the
            // indexer throws KeyNotFoundException.
            StatusInfo targetMemberSkillStatus = this.memberSubjects[UsoloDataStore.Instance.GetModel<MainViewInfo>().user.usolo_battle_user_data_id].LatestStatus;
            //状態異常なし
            if (targetMemberSkillStatus == null) {
                // Every branch clamps the result to at least 5. Example: action_interval 12 with a
                // DOWN value of 9 gives 3, which is raised to 5, while UP 9 gives 21.
                value = Math.Max(5,targetSkill.action_interval);
            } else if (targetMemberSkillStatus.status_effect == STATUS_EFFECT.SKILL_ACTION_INTERVAL_DOWN) {
                value = Math.Max(5,targetSkill.action_interval - targetMemberSkillStatus.value);
            } else if (targetMemberSkillStatus.status_effect == STATUS_EFFECT.SKILL_ACTION_INTERVAL_UP) {
                value = Math.Max(5,targetSkill.action_interval + targetMemberSkillStatus.value);
            } else {
                // Any effect other than the two skill-interval ones is logged and ignored, and the
                // clamped base interval is used.
                Debug.LogError("GetProcessedSkillActionInterval Error: status_effectが" + targetMemberSkillStatus.status_effect + "はありえません");
                value = Math.Max(5, targetSkill.action_interval);
            }

            return value;
        }
    }
}
