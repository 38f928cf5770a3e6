/*
 * Forwards calls to TickDown and TickFinish_Fire to whatever handlers are subscribed to the
 * matching events, and does nothing when none are attached.
 */
using UnityEngine;

namespace SingleCampaign
{
    public class QuestStartAnim : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public event System.Action OnTickDown;
        public void TickDown()
        {
            if (OnTickDown != null)
                OnTickDown();
        }

        public event System.Action OnTickFinish_Fire;
        public void TickFinish_Fire()
        {
            if (OnTickFinish_Fire != null)
                OnTickFinish_Fire();
        }
    }
}
