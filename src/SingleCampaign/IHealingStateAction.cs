namespace SingleCampaign
{
    /// <summary>
    /// Told each time a healing status gives hp to a unit.
    /// </summary>
    public interface IHealingStateAction : IAbnormalStateEventListener
    {
        void OnHealHP(HealingStateAction actionTarget, double increase, double oldhp, double nowhp);
    }
}
