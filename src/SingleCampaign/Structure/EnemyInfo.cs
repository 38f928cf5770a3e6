/*
 * Model of one battle enemy that also keeps the JSON it was built from. ActiveEnemiesInfo feeds
 * that JSON to Update when fresh data arrives for a known id. The copy constructor carries the
 * same JSON reference over, so copies refresh from identical source data.
 */
using Boomlagoon.JSON;
using UnityEngine;

namespace SingleCampaign.Structure {
	public class EnemyInfo : JsonBasedModel {
		[IdentityField]
		public int usolo_battle_enemy_data_id;
		public int usolo_enemy_mst_id;	//敵マスタテーブルID
		public string name;				//名前
		public int max_hp;				//HP最大値
		public int hp;					//現在HP
		public int attribute;			//属性
		public bool is_rare;			//レアかどうか
		public bool is_boss;
		public bool is_big_boss;
		public string img;				//各種アセットステータスパネルのデータ
		public DropCardInfo[] drop_cards;			//ドロップカード種類
		public DropItemInfo[] drop_items;			//ドロップアイテム種類
		public int drop_virtual_money;	//ドロップ金額
		public double action_interval;
		public double drop_exp;
		public int damage;				//スキル威力
		public double recovery_hp;		//体力回復威力
		public StatusInfo[] statuses;

		public EnemyInfo(JSONObject enemyInfoObj) : base(enemyInfoObj){
			OriginalJsonObject = enemyInfoObj;
		}

		// こいつ、newで作ったり、Mergeしたりしているが、、、。
		public EnemyInfo(EnemyInfo baseModel) : base(baseModel){
			OriginalJsonObject = baseModel.OriginalJsonObject;
		}

		public JSONObject OriginalJsonObject{get; private set;}
	}
}
