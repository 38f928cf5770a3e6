/*
 * Each constant equals one StatusInfo category, and some categories carry two names, so the
 * constants are not all distinct.
 */
using SingleCampaign.Structure;

namespace SingleCampaign
{
    /// <summary>
    /// Values of StatusInfo.status_effect, named by what the ailment does.
    /// </summary>
    public static class STATUS_EFFECT
    {
        public const int POISON = StatusInfo.StatusEffectCategory_POISON;
        public const int SKILL_LOCK = StatusInfo.StatusEffectCategory_PARALYSIS;
        public const int BLIND = StatusInfo.StatusEffectCategory_BLINDNESS;
        public const int CONFUSION = StatusInfo.StatusEffectCategory_CONFUSION;
        public const int HP_RECOVERY = StatusInfo.StatusEffectCategory_HEALING;
        public const int ATTACK_DAMAGE_DOWN = StatusInfo.StatusEffectCategory_DAMAGEQUANTITY_DOWN;
        public const int ATTACK_DAMAGE_UP = StatusInfo.StatusEffectCategory_DAMAGEQUANTITY_UP;
        /// <summary>
        /// A longer action interval means a lower action speed, so the INTERVAL_UP names take the
        /// SPEED_DOWN category and the INTERVAL_DOWN names take SPEED_UP. The enemy and skill pairs
        /// share values, so one switch cannot list both as case labels.
        /// </summary>
        public const int ENEMY_ACTION_INTERVAL_UP = StatusInfo.StatusEffectCategory_ACTION_SPEED_DOWN;
        public const int ENEMY_ACTION_INTERVAL_DOWN = StatusInfo.StatusEffectCategory_ACTION_SPEED_UP;
        public const int SKILL_ACTION_INTERVAL_UP = StatusInfo.StatusEffectCategory_ACTION_SPEED_DOWN;
        public const int SKILL_ACTION_INTERVAL_DOWN = StatusInfo.StatusEffectCategory_ACTION_SPEED_UP;
        public const int SP_RECOVERY_INERTVAL_UP = StatusInfo.StatusEffectCategory_SP_SPEED_UP;
        public const int SP_RECOVERY_INERTVAL_DOWN = StatusInfo.StatusEffectCategory_SP_SPEED_DOWN;
    }
}
