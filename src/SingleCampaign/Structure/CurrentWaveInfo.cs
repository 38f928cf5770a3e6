/*
 * Describes the wave now in play. The constructor copies the wave's data through Merge and records
 * whether this is the last wave. It then totals, over the given enemies, the money and experience
 * they can drop and how many drop objects of each rarity they carry.
 */
using UnityEngine;
using System.Collections.Generic;
using Gemini;
using SingleCampaign.Common;

namespace SingleCampaign.Structure
{
    // 現在のwaveを表現する
    // 名称などはWaveInfoで定義されているが、現在のwaveに必要なものだけ定義
    public class CurrentWaveInfo : WaveInfo
    {
        public CurrentWaveInfo(WaveInfo wave, bool isFinishedWave, EnemyInfo[] enemies)
            : base(null)
        {
            this.is_finish_wave = isFinishedWave;
            this.Merge(wave);
            this.SetAcquirableVirtualMoneyMax(enemies);
            this.SetAcquirableExpMax(enemies);
            this.SetAcquirableDropObjectCounts(enemies);
        }

        // 最終のwaveかどうか
        public bool is_finish_wave { get; private set; }

        public double AcquirableVirtualMoneyMax { get; private set; }

        public double AcquirableExpMax { get; private set; }

        public Dictionary<double, double> AcquirableDropObjectCounts { get; private set; }

        public void UpdateIsFinishWave(bool flag)
        {
            // Only a true value is stored, so once a wave is marked final it stays final.
            if (flag)
                this.is_finish_wave = flag;
        }

        public void SetAcquirableVirtualMoneyMax(EnemyInfo[] enemies)
        {
            // Recomputed from zero on each call, so calling again replaces the previous total
            // instead of adding to it.
            this.AcquirableVirtualMoneyMax = 0;
            foreach (EnemyInfo nowEnemy in enemies)
                this.AcquirableVirtualMoneyMax += nowEnemy.drop_virtual_money;
        }

        public void SetAcquirableExpMax(EnemyInfo[] enemies)
        {
            this.AcquirableExpMax = 0;
            foreach (EnemyInfo nowEnemy in enemies)
                this.AcquirableExpMax += nowEnemy.drop_exp;
        }

        public void SetAcquirableDropObjectCounts(EnemyInfo[] enemies)
        {
            // Items and cards share one count per drop_rarity. An enemy with two rarity-3 items,
            // one rarity-3 card and one rarity-5 card yields {3: 3, 5: 1}.
            this.AcquirableDropObjectCounts = new Dictionary<double, double>();

            foreach (EnemyInfo nowEnemy in enemies)
            {
                foreach (DropItemInfo nowItem in nowEnemy.drop_items)
                {
                    if (!this.AcquirableDropObjectCounts.ContainsKey(nowItem.drop_rarity))
                        this.AcquirableDropObjectCounts.Add(nowItem.drop_rarity, 0);

                    this.AcquirableDropObjectCounts[nowItem.drop_rarity]++;
                }

                foreach (DropCardInfo nowCard in nowEnemy.drop_cards)
                {
                    if (!this.AcquirableDropObjectCounts.ContainsKey(nowCard.drop_rarity))
                        this.AcquirableDropObjectCounts.Add(nowCard.drop_rarity, 0);

                    this.AcquirableDropObjectCounts[nowCard.drop_rarity]++;
                }
            }
        }
    }
}
