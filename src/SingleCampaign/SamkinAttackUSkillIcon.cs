/*
 * Tells a short tap from a long press: Down starts timing, Up raises OnClick if released under
 * half a second, and Update raises OnPress once the hold reaches it. Both paths reset state, so
 * each press raises at most one event.
 */
using System;
using UnityEngine;

namespace SingleCampaign
{
    public class SamkinAttackUSkillIcon : MonoBehaviour
    {
        private bool isPressing;
        private DateTime pressStarted;

        public event Action OnClick;

        public event Action OnPress;

        public float PressingTime
        {
            get
            {
                return (float)DateTime.Now.Subtract(pressStarted).TotalMilliseconds / 1000;
            }
        }

        public void Reset()
        {
            isPressing = false;
            // With MaxValue as start, PressingTime is negative while idle.
            pressStarted = DateTime.MaxValue;
        }

        public void Down()
        {
            isPressing = true;
            pressStarted = DateTime.Now;
        }

        public void Up()
        {
            // After a long press, Update has already reset, so release raises no click.
            if (!isPressing)
            {
                return;
            }

            if (PressingTime < 0.5f && OnClick != null)
            {
                OnClick();
            }

            Reset();
        }

        private void Awake()
        {
            Reset();
        }

        private void Update()
        {
            if (!isPressing)
            {
                return;
            }

            if (0.5f <= PressingTime && OnPress != null)
            {
                OnPress();
                // Clearing isPressing stops repeated OnPress calls.
                Reset();
            }
        }
    }
}
