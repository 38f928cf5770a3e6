using SingleCampaign.Structure;

namespace SingleCampaign
{
    /// <summary>
    /// Rarity of a drop box: bronze, silver, gold.
    /// </summary>
    public enum ItemRank
    {
        Common = 1,
        Rare = 2,
        SuperRare = 3,
    }

    /// <summary>
    /// Buff and debuff statuses that show an animation on a unit.
    /// </summary>
    public enum StatusEffect
    {
        ATTACK_BUFF = StatusInfo.StatusEffectCategory_ATTACK_BUFF,
        ATTACK_DEBUFF = StatusInfo.StatusEffectCategory_ATTACK_DEBUFF,
        DEFENSE_BUFF = StatusInfo.StatusEffectCategory_DEFENCE_BUFF,
        DEFENSE_DEBUFF = StatusInfo.StatusEffectCategory_DEFENCE_DEBUFF,
    }

    /// <summary>
    /// Buff and debuff statuses that show a value label on a member.
    /// </summary>
    public enum EnumLabelStatus
    {
        Atk_Buff = StatusInfo.StatusEffectCategory_ATTACK_BUFF,
        Atk_DeBuff = StatusInfo.StatusEffectCategory_ATTACK_DEBUFF,
        Def_Buff = StatusInfo.StatusEffectCategory_DEFENCE_BUFF,
        Def_DeBuff = StatusInfo.StatusEffectCategory_DEFENCE_DEBUFF,
    }

    /// <summary>
    /// Values of EffectInfo.category.
    /// </summary>
    public enum EffectCategory
    {
        Damage = EffectInfo.EffectCategory_ATTACK,
        Buff = EffectInfo.EffectCategory_BUFF,
        Debuff = EffectInfo.EffectCategory_DEBUFF,
        Recover = EffectInfo.EffectCategory_RECOVER,
        AbnormalRecover = EffectInfo.EffectCategory_ABNORMAL_RECOVER,
    }

    /// <summary>
    /// Effect categories that show a label of their own.
    /// </summary>
    public enum EnumLabelEffect
    {
        Ignition = 7,
    }

    /// <summary>
    /// Levels of an effect; from All on it covers the whole screen.
    /// </summary>
    public enum EffectLevel
    {
        All = 4,
    }

    /// <summary>
    /// Attributes of skills and units for the attribute matchup.
    /// </summary>
    public enum SkillAttribute
    {
        None = 1,
        Fly = 2,
        Party = 3,
    }

    /// <summary>
    /// Attribute of a plain attack, which plays the job's own attack effect.
    /// </summary>
    public enum AttributeKind
    {
        Normal = 0,
    }
}
