/*
 * Shared engine for the status-effect trackers. Server facts and periodic ticks move each
 * combatant's subject through start, refresh and release, and notify its listeners. Both Apply
 * methods pass every enemy and member status through the virtual updateStatus, which subclasses
 * override to keep only their own effect. EventTimer_OnTick clears statuses whose duration_date
 * has passed and, for subclasses that implement IPeriodicUpdateActionState, runs their periodic
 * action on a fixed interval in seconds.
 */
using System.Collections.Generic;
using SingleCampaign.Structure;
using UnityEngine;

namespace SingleCampaign {
    public abstract class DefaultStateAction : AbstractStateAction {
        protected DefaultStateAction() {
        }

        public override void ApplyInitializeFact(InitializeFactInfo initializeinfo) {
            // A null fact is ignored, and enemies are handled before members.
            if (initializeinfo == null) return;

            //1：敵のmember内に格納されているstatus情報毎に状態異常に関する処理を行う。
            this.EachEnemyStatus(initializeinfo.enemies,(dataId, status) => {
                this.updateStatus(ref enemySubjects,dataId,status);
            });
            
            //2：プレイヤーのmember内に格納されているstatus情報毎に状態異常に関する処理を行う。
            this.EachMemberStatus(initializeinfo.members,(dataId,status)=>{
                this.updateStatus(ref memberSubjects,dataId,status);
            });
        }

        public override void ApplySkillFact(SkillAttackFactInfo attackinfo) {
            if (attackinfo == null) return;


            //1：敵のmember内に格納されているstatus情報毎に状態異常に関する処理を行う。
            this.EachEnemyStatus(attackinfo.enemies, (dataId, status) => {
                this.updateStatus(ref enemySubjects,dataId,status);
            });

            //2：プレイヤーのmember内に格納されているstatus情報毎に状態異常に関する処理を行う。
            this.EachMemberStatus(attackinfo.members,(dataId,status)=> {
                this.updateStatus(ref memberSubjects,dataId,status);
            });
        }

        /// <summary>
        /// Returns right after a release, so for a combatant that already has a subject, an ending
        /// status never becomes LatestStatus.
        /// </summary>
        protected virtual void updateStatus(ref Dictionary<double,StateActionSubject> targetSubjectDictionary ,double dataId,StatusInfo status) {
            Debug.Log("ステータス：" + status.status_effect);
            if (targetSubjectDictionary.ContainsKey(dataId)) {
                //statusがvalidでない場合、状態異常効果が終わっていることを意味しています。
                if (status.valid == false || status.duration_date <= EventTimer.Instance.GetServerCurrentTime()) {
                    bool _is_time_out = status.duration_date <= EventTimer.Instance.GetServerCurrentTime();
                    targetSubjectDictionary[dataId].EachActionListener((obj) => {
                        obj.OnRelease(this, status , _is_time_out);
                    });
                    targetSubjectDictionary[dataId].LatestStatus = null;
                    return;
                }
            } else {
                // An unseen id gets a subject with no listeners, so the possession notice below
                // reaches nobody for it.
                targetSubjectDictionary.Add(dataId,new StateActionSubject(null,null));
            }

            // A status that arrives while another is active replaces it without OnPossession, so
            // listeners hear of the start once and of the release later.
            Debug.Log("最新のステータス：" + targetSubjectDictionary[dataId].LatestStatus);

            // 対象者がまだ状態異常になっていなければ、リスナーに状態異常の発生を知らせる。
            if (targetSubjectDictionary[dataId].LatestStatus == null) {
                targetSubjectDictionary[dataId].EachActionListener((obj)=>{
                    obj.OnPossession(this,status);
                });
            }
            //targetSubjectsStatusを持っているかの確認が終了したため、新しいステータスを上書きするスペースを確保できました。
            targetSubjectDictionary[dataId].LatestStatus = status;
        }

        public override void EventTimer_OnTick() {
            var nowTime=EventTimer.Instance.GetServerCurrentTime();

            // me stays null when the subclass lacks IPeriodicUpdateActionState or MainViewInfo is
            // missing. Expiry below still runs, and only the periodic actions are skipped.
            var me=this as IPeriodicUpdateActionState;
            var model = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            if ( model == null ){
                me = null;
            }

            //ここからプレイヤー側に_hashTableが対象にされていた時の処理
            foreach (var memberSubId_Sub in this.memberSubjects) {
                var targetSubjectMember = memberSubId_Sub.Value;
                var usolo_battle_member_data_id = memberSubId_Sub.Key;

                //ステータスがnullでないなら？
                if (targetSubjectMember.LatestStatus != null &&

                        //現在時刻に比べ、stausデータのdurationDateが古い場合、
                        targetSubjectMember.LatestStatus.duration_date <= nowTime
                    ) {
                    var memberSub = targetSubjectMember;
                    //すべての管理しているstateActionクラスに対象になってる攻撃対象の情報に更新があったことを知らせる
                    targetSubjectMember.EachActionListener(delegate(IAbnormalStateEventListener obj) {
                        bool _is_time_out = true;
                        obj.OnRelease(this, memberSub.LatestStatus, _is_time_out);
                    });
                    memberSub.LatestStatus = null;
                }

                if (targetSubjectMember.LatestStatus == null) continue;
                if (me == null)continue;

                var diffTime = (nowTime - targetSubjectMember.LatestStatus.start_date);

                // Counts whole seconds since the status started, and the action fires when that
                // count is a multiple of status_update_sec. Example: with status_update_sec 3, 6.4
                // s elapsed truncates to 6 and fires, while 7 s does not. Each call that lands in
                // a qualifying second fires again, so the rate depends on how often ticks arrive.
                int sum = (int)diffTime.TotalSeconds;

                if (sum % model.battle.status_update_sec == 0) {
                    me.PeriodicEventAction_ForMember(usolo_battle_member_data_id, targetSubjectMember);
                }
            }
            //　ここまでプレイヤー側に_hashTableが対象にされていた時の処理

            //ここから敵側に_hashTableが対象にされていた時の処理
            foreach (var enemySubId_Sub in this.enemySubjects) {
                var targetSubjectEnemy = enemySubId_Sub.Value;
                var usolo_battle_enemy_data_id = enemySubId_Sub.Key;

                //ステータスがnullでないなら？
                if (targetSubjectEnemy.LatestStatus != null &&

                    //現在時刻に比べ、stausデータのdurationDateが古い場合、
                    targetSubjectEnemy.LatestStatus.duration_date <= nowTime
                ) {

                    var enemySub = targetSubjectEnemy;
                    //すべての管理しているstateActionクラスに対象になってる攻撃対象の情報に更新があったことを知らせる
                    targetSubjectEnemy.EachActionListener(delegate(IAbnormalStateEventListener obj) {
                        bool _is_time_out = true;
                        obj.OnRelease(this, enemySub.LatestStatus, _is_time_out);
                    });
                    enemySub.LatestStatus = null; // その攻撃対象の状態異常効果が終了しきったことを記録する
                }

                if (targetSubjectEnemy.LatestStatus == null) continue;
                if (me == null)continue;

                var diffTime = (nowTime - targetSubjectEnemy.LatestStatus.start_date);
                int sum = (int)diffTime.TotalSeconds;

                if (sum % model.battle.status_update_sec == 0) {
                    me.PeriodicEventAction_ForEnemy(usolo_battle_enemy_data_id, targetSubjectEnemy);
                }
            }
            //　ここまで敵側に_hashTableが対象にされていた時の処理
        }
    }
}
