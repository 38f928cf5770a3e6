using UnityEngine;

namespace Aries.Common
{
    /// <summary>
    /// The root object the Aries managers sit on, kept across scene loads.
    /// </summary>
    public class AriesRootObject : MonoBehaviour
    {
        private static AriesRootObject instance;

        public static AriesRootObject Instance()
        {
            if (instance == null)
            {
                instance = new GameObject("AriesRootObject").AddComponent<AriesRootObject>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }
}
