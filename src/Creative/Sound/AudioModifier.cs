/*
 * Plain data holders: AudioModifier pairs a set of AudioParameters with a reference to another
 * AudioModifier, and AudioParameters keeps volume, pitch and stereo pan values.
 */
using UnityEngine;

namespace Creative.Sound
{
    public class AudioModifier
    {
        private AudioParameters parameters;
        /// <summary>
        /// Lets modifiers be linked one after another; it stays null unless a caller assigns a next
        /// modifier.
        /// </summary>
        private AudioModifier destination;

        public AudioModifier()
        {
            // Each modifier starts with its own parameter object at the defaults below, not shared
            // with other modifiers.
            parameters = new AudioParameters();
            destination = null;
        }

        public AudioParameters Parameters
        {
            get
            {
                return parameters;
            }

            set
            {
                parameters = value;
            }
        }

        public AudioModifier Destination
        {
            get
            {
                return destination;
            }

            set
            {
                destination = value;
            }
        }

        public AudioSource Apply(AudioSource audioSource)
        {
            return null;
        }
    }

    public class AudioParameters
    {
        /// <summary>
        /// All three values start at 1, and the setters accept any float without clamping.
        /// </summary>
        private float volume = 1f;
        private float pitch = 1f;
        private float panStereo = 1f;

        public float Volume
        {
            get
            {
                return volume;
            }

            set
            {
                volume = value;
            }
        }

        public float Pitch
        {
            get
            {
                return pitch;
            }

            set
            {
                pitch = value;
            }
        }

        public float PanStereo
        {
            get
            {
                return panStereo;
            }

            set
            {
                panStereo = value;
            }
        }
    }
}
