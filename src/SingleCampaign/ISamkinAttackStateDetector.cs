namespace SingleCampaign
{
    /// <summary>
    /// Whether the player may act and whether a samkin attack is running.
    /// </summary>
    public interface ISamkinAttackStateDetector
    {
        bool IsControllable { get; set; }

        bool IsAttackOngoing { get; set; }
    }
}
