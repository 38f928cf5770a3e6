/*
 * Keeps per-combatant abnormal-status state for the battle. StateActionSubject holds one
 * combatant's listeners and the status now applied to it. AbstractStateAction keeps one such
 * subject per member and per enemy, keyed by data id as a double. Subclasses apply server facts
 * and timer ticks to these subjects, and the two Each...Status helpers flatten the statuses in
 * fact data so that a subclass handles them one at a time along with the owner's id.
 */
using System;
using System.Collections.Generic;
using SingleCampaign.Structure;

namespace SingleCampaign {
    public class StateActionSubject {
        public List<IAbnormalStateEventListener> ActionListeners { get; private set; }
        /// <summary>
        /// Null means no effect of this kind is active on the combatant; subclasses set and clear
        /// it.
        /// </summary>
        public StatusInfo LatestStatus {get;set;}

        public StateActionSubject(StatusInfo latestStatus, IAbnormalStateEventListener actionListener) {
            LatestStatus = latestStatus;
            AddActionListener(actionListener);
        }

        /// <summary>
        /// The list is created on first use and a null listener is skipped, so a subject built with
        /// a null listener starts with an empty list.
        /// </summary>
        public void AddActionListener(IAbnormalStateEventListener addListener) {
            if (ActionListeners == null) {
                ActionListeners = new List<IAbnormalStateEventListener>();
            }

            if (addListener != null) {
                ActionListeners.Add(addListener);
            }
        }

        public void EachActionListener(Action<IAbnormalStateEventListener> action) {
            if (ActionListeners == null) {
                return;
            }

            foreach (var obj in ActionListeners) {
                action(obj);
            }
        }
    }

    public abstract class AbstractStateAction {
        /// <summary>
        /// Keyed by the combatant's data id as a double; the Each...Status helpers cast ids the
        /// same way, so their ids match these keys.
        /// </summary>
        protected Dictionary<double, StateActionSubject> memberSubjects;
        protected Dictionary<double, StateActionSubject> enemySubjects;

        public abstract void ApplySkillFact(SkillAttackFactInfo attackinfo);

        public abstract void ApplyInitializeFact(InitializeFactInfo initializeinfo);

        public abstract void EventTimer_OnTick();

        public AbstractStateAction() {
            memberSubjects = new Dictionary<double, StateActionSubject>();
            enemySubjects = new Dictionary<double, StateActionSubject>();
        }

        //敵のmember内に格納されているstatus指定のActionを実行します。
        protected void EachEnemyStatus(EnemyInfo[] enemiesinfo, Action<double, StatusInfo> actionWithDataIdAndStatusInfo) {
            // Null or empty arrays, and enemies with no statuses, call the action zero times.
            if (enemiesinfo != null && enemiesinfo.Length > 0) {
                //スキル情報の中にある敵が持つステータスを一つずつ変更してゆく。
                foreach (var enemyinfo in enemiesinfo) {
                    if (enemyinfo.statuses != null && enemyinfo.statuses.Length > 0) {
                        foreach (var status in enemyinfo.statuses) {
                            actionWithDataIdAndStatusInfo((double)enemyinfo.usolo_battle_enemy_data_id, status);
                        }
                    }
                }
            }
        }

        //プレイヤーのmember内に格納されているstatus指定のActionを実行します。
        protected void EachMemberStatus(MemberInfo[] membersinfo, Action<double, StatusInfo> actionWithDataIdStatusInfo) {
            if (membersinfo != null && membersinfo.Length > 0) {
                //スキル情報の中にあるプレイヤーが持つステータスを一つずつ変更してゆく。
                foreach (var membersinfo1 in membersinfo) {
                    if (membersinfo1.statuses != null && membersinfo1.statuses.Length > 0) {
                        foreach (var status in membersinfo1.statuses) {
                            actionWithDataIdStatusInfo((double)membersinfo1.usolo_battle_user_data_id, status);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first listener for an id creates its subject with no status, and later ones are
        /// appended to it; nothing stops the same listener from being added twice.
        /// </summary>
        public virtual void AddMemberEventListener(double usolo_battle_user_data_id,IAbnormalStateEventListener listener ) {
            if ( memberSubjects.ContainsKey(usolo_battle_user_data_id) ) {
                memberSubjects[usolo_battle_user_data_id].AddActionListener(listener);
            } else {
                memberSubjects.Add(usolo_battle_user_data_id,new StateActionSubject(null , listener));
            }
        }

        public virtual void AddEnemyEventListener( double usolo_battle_enemy_data_id , IAbnormalStateEventListener listener) {
            if(enemySubjects.ContainsKey(usolo_battle_enemy_data_id)) {
                enemySubjects[usolo_battle_enemy_data_id].AddActionListener(listener);
            }else{
                enemySubjects.Add(usolo_battle_enemy_data_id , new StateActionSubject(null , listener));
            }
        }
    }
}
