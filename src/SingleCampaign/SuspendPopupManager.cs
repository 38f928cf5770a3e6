/*
 * A scene singleton, registered in Awake, that shows, hides and reports the active state of one
 * assigned popup object. Instance is null before Awake runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SingleCampaign
{
    public class SuspendPopupManager : MonoBehaviour
    {
        private static SuspendPopupManager instance;

        public GameObject SuspendPopup;

        public static SuspendPopupManager Instance
        {
            get { return instance; }
        }

        void Awake()
        {
            instance = this;
        }

        public void Show()
        {
            SuspendPopup.SetActive(true);
        }

        public void Hide()
        {
            // Show, Hide and IsActive all use SuspendPopup without a null check, so it must be
            // assigned.
            SuspendPopup.SetActive(false);
        }

        public bool IsActive()
        {
            return SuspendPopup.activeSelf;
        }
    }
}
