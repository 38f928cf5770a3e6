/*
 * Applies healing over time. HP_RECOVERY statuses are tracked through DefaultStateAction, and on
 * each qualifying tick the periodic methods add the status value to the combatant's HP in
 * UsoloDataStore, capped at max_hp, then tell listeners through OnHealHP. Listeners are cast to
 * IHealingStateAction, so they are registered through AddMemberHealEventListener or
 * AddEnemyHealEventListener; the inherited registration methods are overridden to throw.
 */
using System;
using System.Collections.Generic;
using SingleCampaign.Structure;

namespace SingleCampaign {
    /// <summary>
    /// 回復
    /// </summary>
    public class HealingStateAction : DefaultStateAction , IPeriodicUpdateActionState {
        public HealingStateAction() {
    
        }

        protected override void updateStatus(ref Dictionary<double, StateActionSubject> targetSubjectDictionary, double dataId, StatusInfo status) {
            if (status.status_effect != STATUS_EFFECT.HP_RECOVERY) {
                return;
            }
            base.updateStatus(ref targetSubjectDictionary, dataId, status);
        }

        //毎1秒間経過した段階でこのメソッドを呼ぶ
        public void PeriodicEventAction_ForMember(double usolo_battle_user_data_id , StateActionSubject targetSubject) {
            ActiveMembersInfo activeMembers = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if (!activeMembers.HasMember(usolo_battle_user_data_id)) {
                return;
            }
            MemberInfo targetMember = activeMembers.full_players[usolo_battle_user_data_id];

            var oldhp = targetMember.hp;

            // value is a flat amount per tick, unlike poison's fraction of max_hp.
            double increase = targetSubject.LatestStatus.value;

            // Example: hp 90, max_hp 100 and value 15 give 105, capped at 100; OnHealHP still gets
            // 15 as the increase, with old hp 90 and new hp 100. The int cast drops any fraction.
            targetMember.hp = (int)Math.Min(targetMember.max_hp,(targetMember.hp+increase));

            UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players[usolo_battle_user_data_id].hp = targetMember.hp;

            // A listener that does not implement IHealingStateAction would throw
            // InvalidCastException here.
            targetSubject.EachActionListener(delegate(IAbnormalStateEventListener obj) {
                ((IHealingStateAction)obj).OnHealHP(this,increase,oldhp,targetMember.hp);
            });
        }

        public void PeriodicEventAction_ForEnemy(double usolo_battle_enemy_data_id, StateActionSubject targetSubject) {
            // Active enemies are keyed by int, so the double id is truncated, and a missing enemy
            // is skipped without a log.
            int key = (int)usolo_battle_enemy_data_id;

            ActiveEnemiesInfo activeEnemies = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>(); //もういちど下にも同じ処理があります
            if ( !activeEnemies.active_enemies.ContainsKey(key) ){
                return;
            }
            EnemyInfo targetEnemy = activeEnemies.active_enemies[key];

            var oldhp = targetEnemy.hp;
            double increase = targetSubject.LatestStatus.value;

            // Uses the same cap and truncation as the member case.
            targetEnemy.hp = (int)Math.Min(targetEnemy.max_hp , (targetEnemy.hp + increase));

            UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>().active_enemies[key].hp = targetEnemy.hp;

            targetSubject.EachActionListener(delegate(IAbnormalStateEventListener obj) {
                ((IHealingStateAction)obj).OnHealHP(this,increase,oldhp,targetEnemy.hp);
            });
        }

        //親クラスのスーパー無効化
        public override void AddEnemyEventListener(double usolo_battle_enemy_data_id, IAbnormalStateEventListener listener) {
            // Blocked so that only IHealingStateAction listeners are added; calls reach this even
            // through a base-class reference.
            throw new NotImplementedException();
        }

        //回復用のスーパーメソッドを作成
        public void AddEnemyHealEventListener(double usolo_battle_enemy_data_id , IHealingStateAction listener) {
            //親のスーパー呼び出しで代用
            base.AddEnemyEventListener(usolo_battle_enemy_data_id,listener);
        }

        //親クラスのスーパー無効化
        public override void AddMemberEventListener(double usolo_battle_user_data_id, IAbnormalStateEventListener listener) {
            throw new NotImplementedException();
        }

        //回復用のスーパー作成
        public void AddMemberHealEventListener(double usolo_battle_member_data_id , IHealingStateAction listener) {
            //親のスーパー呼び出しで代用
            base.AddMemberEventListener(usolo_battle_member_data_id,listener);
        }
    }
}
