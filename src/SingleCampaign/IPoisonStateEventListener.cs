namespace SingleCampaign
{
    /// <summary>
    /// Told each time poison takes hp from a unit.
    /// </summary>
    public interface IPoisonStateEventListener : IAbnormalStateEventListener
    {
        void OnPoisonDamage(PoisonStateAction actionTarget, double subtrahend, double oldhp, double nowhp);
    }
}
