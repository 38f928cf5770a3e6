/*
 * One status effect on a member, merged in arrays by status_effect, so an update matches an
 * existing status with the same value.
 */
namespace SingleCampaign.Structure
{
	using System;
	
	using Boomlagoon.JSON;
	
	public class StatusInfo : JsonBasedModel
	{
		/// <summary>
		/// A public field, so a JSON key of the same name or Merge can set it; otherwise it stays
		/// false.
		/// </summary>
		public bool IsPlayed;
		public const int StatusEffectCategory_POISON = 1;
		public const int StatusEffectCategory_PARALYSIS = 2;
		public const int StatusEffectCategory_BLINDNESS = 3;
		public const int StatusEffectCategory_CONFUSION = 4;
		public const int StatusEffectCategory_HEALING = 5;
		public const int StatusEffectCategory_DAMAGEQUANTITY_UP = 7;
		public const int StatusEffectCategory_DAMAGEQUANTITY_DOWN = 6;
		public const int StatusEffectCategory_ACTION_SPEED_UP = 20;
		public const int StatusEffectCategory_ACTION_SPEED_DOWN = 21;
		public const int StatusEffectCategory_SP_SPEED_UP = 30;
		public const int StatusEffectCategory_SP_SPEED_DOWN = 31;
		public const int StatusEffectCategory_UATTACK_GUAGE_SPEED_UP = 40;
		public const int StatusEffectCategory_UATTACK_GUAGE_SPEED_DOWN = 41;
		public const int StatusEffectCategory_ATTACK_BUFF = 50;
		public const int StatusEffectCategory_ATTACK_DEBUFF = 51;
		public const int StatusEffectCategory_DEFENCE_BUFF = 60;
		public const int StatusEffectCategory_DEFENCE_DEBUFF = 62;
        [IdentityFieldAttribute] public int status_effect;
		public double value;
		public bool valid;
		/// <summary>
		/// Both dates are filled from numeric Unix timestamps and converted to local time.
		/// </summary>
		public DateTime duration_date;
		public DateTime start_date;
		public int level;


		public StatusInfo(JSONObject statusInfoObj)
		:	base(statusInfoObj)
		{ }
	}
}
