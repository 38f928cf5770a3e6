/*
 * Tracks the room's master client by uuid and tells listeners when this device's user becomes the
 * master client. One lazily created instance is shared through Instance. IsMasterClient compares
 * the stored uuid with the current user's uuid from UsoloDataStore on every read.
 */
using SingleCampaign.Structure;

namespace SingleCampaign
{
    /// <summary>
    /// Knows which member of the room is the master client, the one that sends the room's shared requests.
    /// </summary>
    public class MasterClientObserver
    {
        private static MasterClientObserver instance;

        public static MasterClientObserver Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MasterClientObserver();
                }
                return instance;
            }
        }

        public event System.Action OnChangedMasterClientToSelf;

        public string MasterClientUuid { get; private set; }

        public bool IsMasterClient
        {
            get
            {
                var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
                // Without a master uuid or a loaded user, the answer is false.
                if (string.IsNullOrEmpty(MasterClientUuid) || mainViewInfo == null || mainViewInfo.user == null)
                {
                    return false;
                }
                return MasterClientUuid == mainViewInfo.user.uuid;
            }
        }

        public void ChangeMasterClient(string masterClientUuid)
        {
            // Read before the uuid changes, so the event fires only on a change from not master to
            // master. Setting the same uuid again, or losing the role, fires nothing.
            var wasMasterClient = IsMasterClient;
            MasterClientUuid = masterClientUuid;
            if (!wasMasterClient && IsMasterClient && OnChangedMasterClientToSelf != null)
            {
                OnChangedMasterClientToSelf();
            }
        }
    }
}
