/*
 * A process-wide switch that sits in front of the Gemini sound manager and forwards every play,
 * pause, resume and stop request for its four channels (BGM, SE, prior SE and voice) only while it
 * is enabled. Turning it off also stops the last BGM by name and everything currently listed as
 * playing on each channel. Turning it back on only lets later requests through; nothing that was
 * stopped is restarted.
 */
using System.Collections.Generic;
using Gemini;

namespace SingleCampaign
{
    public class SoundManager
    {
        /// <summary>
        /// Built eagerly. The constructor is private, so this is the only instance, and it starts
        /// enabled.
        /// </summary>
        private static readonly SoundManager instance = new SoundManager();
        private bool enabled;

        private SoundManager()
        {
            this.enabled = true;
        }

        public static SoundManager Instance
        {
            get { return instance; }
        }

        public bool Enabled
        {
            get { return this.enabled; }
            // The setter goes through setEnabled so that disabling also silences what is already
            // playing. Assigning the same value again repeats that stop pass.
            set
            {
                this.setEnabled(value);
            }
        }

        /// <summary>
        /// Always read live from the Gemini manager; this class keeps no copy of the name.
        /// </summary>
        public string LastPlayedBackNameOfBGM
        {
            get
            {
                return Gemini.SoundManager.Instance.LastPlayedBackNameOfBGM;
            }
        }

        /// <summary>
        /// The flag is stored first, so any request that arrives after this point is already gated.
        /// The stop calls go straight to the Gemini manager rather than through this class's own
        /// Stop methods. Those methods would do nothing here, because the flag is already false.
        /// </summary>
        private void setEnabled(bool value)
        {
            this.enabled = value;

            if (!this.enabled)
            {
                // Skipped when no BGM name has been recorded, so StopBGM is never handed a null or
                // empty name from here.
                if (!string.IsNullOrEmpty(this.LastPlayedBackNameOfBGM))
                {
                    Gemini.SoundManager.Instance.StopBGM(this.LastPlayedBackNameOfBGM);
                }

                // Each channel is stopped by catalog name through the stop call of that channel.
                foreach (var value_ in Gemini.SoundManager.Instance.PlayingBackBGM.Values)
                {
                    Gemini.SoundManager.Instance.StopBGM(value_.CatalogItem.Name);
                }

                // The values are copied into a new list first, so the loop walks a snapshot rather
                // than the live dictionary that the stop calls act on.
                foreach (var value_ in new List<PlayingBackSound>(Gemini.SoundManager.Instance.PlayingBackSE.Values))
                {
                    Gemini.SoundManager.Instance.StopSE(value_.CatalogItem.Name);
                }

                foreach (var value_ in new List<PlayingBackSound>(Gemini.SoundManager.Instance.PlayingBackPriorSE.Values))
                {
                    Gemini.SoundManager.Instance.StopPriorSE(value_.CatalogItem.Name);
                }

                foreach (var value_ in new List<PlayingBackSound>(Gemini.SoundManager.Instance.PlayingBackVoice.Values))
                {
                    Gemini.SoundManager.Instance.StopVoice(value_.CatalogItem.Name);
                }
            }
        }

        /// <summary>
        /// BGM loops forever unless the caller passes false. While disabled, the request is dropped
        /// rather than queued.
        /// </summary>
        public void PlayBGM(string name, bool infiniteLoop = true)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.PlayBGM(name, infiniteLoop);
            }
        }

        public void PlaySE(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.PlaySE(name);
            }
        }
        public void PlayPriorSE(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.PlayPriorSE(name);
            }
        }

        public void PlayVoice(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.PlayVoice(name);
            }
        }

        public void PauseBGM(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.PauseBGM(name);
            }
        }

        public void PauseSE(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.PauseSE(name);
            }
        }

        public void PausePriorSE(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.PausePriorSE(name);
            }
        }

        public void PauseVoice(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.PauseVoice(name);
            }
        }

        public void ResumeBGM(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.ResumeBGM(name);
            }
        }

        public void ResumeSE(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.ResumeSE(name);
            }
        }

        public void ResumePriorSE(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.ResumePriorSE(name);
            }
        }

        public void ResumeVoice(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.ResumeVoice(name);
            }
        }

        /// <summary>
        /// The stop wrappers are gated too: while disabled, they do nothing. This is harmless
        /// because disabling has already stopped all tracked sounds.
        /// </summary>
        public void StopBGM(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.StopBGM(name);
            }
        }

        public void StopSE(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.StopSE(name);
            }
        }

        public void StopPriorSE(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.StopPriorSE(name);
            }
        }

        public void StopVoice(string name)
        {
            if (this.enabled)
            {
                Gemini.SoundManager.Instance.StopVoice(name);
            }
        }
    }
}
