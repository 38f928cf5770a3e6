/*
 * Model of one effect: its category, attribute and level, and the members and enemies it targets.
 */
using Boomlagoon.JSON;
using UnityEngine;

namespace SingleCampaign.Structure {
	public class EffectInfo : JsonBasedModel {

		/// <summary>
		/// Values expected in category: 1 to 6 are attack, buff, debuff, recover, abnormal-status
		/// recover and revive.
		/// </summary>
		public const int EffectCategory_ATTACK = 1;
		public const int EffectCategory_BUFF = 2;
		public const int EffectCategory_DEBUFF = 3;
		public const int EffectCategory_RECOVER = 4;
		public const int EffectCategory_ABNORMAL_RECOVER = 5;
		public const int EffectCategory_REVIVE = 6;

		public int attribute;			//属性
		public int category;			//効果カテゴリ
		public MemberInfo[] members;	//効果対象メンバーの情報。
		public EnemyInfo[] enemies;		//効果対象エネミーの情報。

		public int level;
		public EffectInfo(JSONObject effectInfoObj) : base(effectInfoObj) {}

	}
}
