using SingleCampaign.Structure;

namespace SingleCampaign
{
    /// <summary>
    /// Told when a unit comes under a status ailment and when it is released from it.
    /// </summary>
    public interface IAbnormalStateEventListener
    {
        void OnPossession(AbstractStateAction kickAction, StatusInfo latestStatus);

        void OnRelease(AbstractStateAction kickAction, StatusInfo latestStatus, bool isTimeout);
    }
}
