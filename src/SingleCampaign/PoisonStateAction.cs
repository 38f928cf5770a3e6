/*
 * Applies damage over time for POISON statuses. On each qualifying tick the periodic methods take
 * a share of max_hp from the combatant's HP in UsoloDataStore, never going below 1, and report it
 * through OnPoisonDamage. Listeners are cast to IPoisonStateEventListener, so registration goes
 * through AddMemberPoisonEventListener and AddEnemyPoisonEventListener, which pass on to the base
 * methods.
 */
using SingleCampaign.Structure;
using System;
using System.Collections.Generic;

namespace SingleCampaign {
    public class PoisonStateAction : DefaultStateAction , IPeriodicUpdateActionState {
        /// <summary>
        /// The HP floor for poison damage: poison alone leaves a combatant with at least 1 HP.
        /// </summary>
        public const double POISON_ACTION_HP_LOWER_LIMIT_VALUE = 1;

        public PoisonStateAction() {

        }

        protected override void updateStatus(ref Dictionary<double, StateActionSubject> targetSubjectDictionary, double dataId, StatusInfo status) {
            if (status.status_effect != STATUS_EFFECT.POISON) {
                return;
            }
            base.updateStatus(ref targetSubjectDictionary, dataId, status);
        }

        //毎1秒間経過した段階でこのメソッドを呼ぶ
        public void PeriodicEventAction_ForMember(double usolo_battle_user_data_id , StateActionSubject targetSubject) {
            var activeMembers = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if (!activeMembers.HasMember(usolo_battle_user_data_id)) {
                return;
            }

            MemberInfo targetMember = activeMembers.full_players[usolo_battle_user_data_id];

            var oldhp = targetMember.hp;

            // value is a fraction of max_hp. Example: max_hp 200 with value 0.05 takes 10 per
            // tick.
            double subtrahend = targetMember.max_hp * targetSubject.LatestStatus.value;

            // Example: hp 8 minus 10 gives -2, which is raised to 1; OnPoisonDamage still reports
            // 10, with old hp 8 and new hp 1. The int cast truncates any fraction.
            targetMember.hp = (int)Math.Max(POISON_ACTION_HP_LOWER_LIMIT_VALUE,(targetMember.hp - subtrahend));

            UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players[usolo_battle_user_data_id].hp = targetMember.hp;

            // Listeners must implement IPoisonStateEventListener, or the cast throws
            // InvalidCastException.
            targetSubject.EachActionListener(delegate(IAbnormalStateEventListener obj) {
                ((IPoisonStateEventListener)obj).OnPoisonDamage(this, subtrahend, oldhp,targetMember.hp);
            });
        }

        public void PeriodicEventAction_ForEnemy(double usolo_battle_enemy_data_id, StateActionSubject targetSubject) {
            var activeEnemies = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>();
            // The double id is truncated to the store's int key, and a missing enemy is skipped.
            int key = (int)usolo_battle_enemy_data_id;
            if ( !activeEnemies.active_enemies.ContainsKey(key) ){
                return;
            }

            EnemyInfo targetEnemy = activeEnemies.active_enemies[key];
            var oldhp = targetEnemy.hp;

            double subtrahend = targetEnemy.max_hp * targetSubject.LatestStatus.value;

            targetEnemy.hp = (int)Math.Max(POISON_ACTION_HP_LOWER_LIMIT_VALUE,(targetEnemy.hp - subtrahend));

            UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>().active_enemies[key].hp = targetEnemy.hp;

            targetSubject.EachActionListener(delegate(IAbnormalStateEventListener obj) {
                ((IPoisonStateEventListener)obj).OnPoisonDamage(this, subtrahend, oldhp,targetEnemy.hp);
            });
        }

        /// <summary>
        /// Obsolete with error set to true makes direct calls on a PoisonStateAction a compile
        /// error; calls through an AbstractStateAction reference still compile and throw at
        /// runtime.
        /// </summary>
        [Obsolete("PoisonStateAction#AddEnemyEventListener is not work. please use AddEnemyPoisonEventListener.",true)]
        public override void AddEnemyEventListener(double usolo_battle_enemy_data_id, IAbnormalStateEventListener listener) {
            throw new NotImplementedException();
        }

        public void AddEnemyPoisonEventListener(double usolo_battle_enemy_data_id , IPoisonStateEventListener listener) {
            base.AddEnemyEventListener(usolo_battle_enemy_data_id,listener);
        }

        [Obsolete("PoisonStateAction#AddMemberEventListener is not work. please use AddMemberPoisonEventListener.",true)]
        public override void AddMemberEventListener(double usolo_battle_user_data_id, IAbnormalStateEventListener listener) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes IPoisonStateEventListener, so listeners added this way pass the cast in the
        /// periodic methods.
        /// </summary>
        public void AddMemberPoisonEventListener(double usolo_battle_member_data_id , IPoisonStateEventListener listener) {
            base.AddMemberEventListener(usolo_battle_member_data_id,listener);
        }
    }
}
