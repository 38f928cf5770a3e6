/*
 * Wraps the AudioSource on its own GameObject with play, pause, resume and stop controls. A
 * per-frame check raises Finished near or at the end of the clip and calls Release when no
 * playable clip is set. Callers fill in the clip and settings through Retain, then call Play or
 * PlayDelayed. Update samples the source each frame into playbackStarted, which separates a clip
 * that ran out from one that was never started or was paused. Release stops playback, clears the
 * clip and notifies listeners, such as a pool that then destroys the object.
 */
using System;
using UnityEngine;

namespace Creative.Sound
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioPerformer : MonoBehaviour
    {
        private AudioSource audioSource;
        private AudioParameters audioParameters;
        private AudioModifier audioModifier;
        private Transform _transform;
        /// <summary>
        /// Start position in seconds used by Play, PlayDelayed and Stop.
        /// </summary>
        private float playbackOffset;
        private float truncateTime;
        /// <summary>
        /// Position saved by Pause and restored by Resume.
        /// </summary>
        private float lastPlayedBackPosition;
        /// <summary>
        /// Set only by Update from isPlaying and cleared by Pause and Stop, so a paused or stopped
        /// source is not reported as ended.
        /// </summary>
        private bool playbackStarted;

        public event Action<AudioPerformer> Finished;
        public event Action<AudioPerformer> Released;

        public AudioSource AudioSource
        {
            get
            {
                return audioSource;
            }
        }

        public AudioParameters AudioParameters
        {
            get
            {
                return audioParameters;
            }
        }

        public AudioModifier AudioModifier
        {
            get
            {
                return audioModifier;
            }
        }

        public Vector3 AudioPosition
        {
            get
            {
                return _transform.position;
            }
            set
            {
                _transform.position = value;
            }
        }

        public float PlaybackOffset
        {
            get
            {
                return playbackOffset;
            }
            set
            {
                playbackOffset = value;
            }
        }

        public float TruncateTime
        {
            get
            {
                return truncateTime;
            }
            set
            {
                truncateTime = value;
            }
        }

        public bool IsReadyToPlay
        {
            get
            {
                return audioSource != null && audioSource.clip != null && audioSource.clip.isReadyToPlay;
            }
        }

        public bool IsPerforming
        {
            get
            {
                return IsReadyToPlay && audioSource.isPlaying;
            }
        }

        public bool IsReachedToEnd
        {
            get
            {
                // True while playing within the last TruncateTime seconds, or once started playback
                // has run out by itself. With length 10, time 9.7 and TruncateTime 0.5, the
                // remainder 0.3 ≤ 0.5 gives true. With TruncateTime 0, it is true only at the very end.
                return (IsPerforming && (audioSource.clip.length - audioSource.time) <= TruncateTime)
                    || (playbackStarted && IsReadyToPlay && !audioSource.isPlaying);
            }
        }

        public void Retain(Action<AudioPerformer> initializer)
        {
            if (initializer == null)
            {
                throw new ArgumentNullException();
            }

            initializer(this);
        }

        public void Release()
        {
            Stop();

            audioSource.clip = null;

            if (Released != null)
            {
                Released(this);
            }
        }

        public void Play()
        {
            // Does nothing without a ready clip or while already playing, so a second Play does
            // not restart from the offset.
            if (!IsReadyToPlay || IsPerforming)
            {
                return;
            }

            audioSource.time = PlaybackOffset;
            audioSource.Play();
        }

        public void PlayDelayed(float delay)
        {
            if (!IsReadyToPlay || IsPerforming)
            {
                return;
            }

            audioSource.time = PlaybackOffset;
            audioSource.PlayDelayed(delay);
        }

        public void Pause()
        {
            if (!IsPerforming)
            {
                return;
            }

            audioSource.Pause();
            // Cleared so the now silent source is not taken for a finished one by IsReachedToEnd.
            playbackStarted = false;
            lastPlayedBackPosition = audioSource.time;
        }

        public void Resume()
        {
            if (!IsReadyToPlay || IsPerforming)
            {
                return;
            }

            audioSource.time = lastPlayedBackPosition;
            audioSource.Play();
        }

        public void Stop()
        {
            playbackStarted = false;

            if (!IsPerforming)
            {
                return;
            }

            audioSource.Stop();
            // Rewinds to the offset; calling Stop on a source that is not playing only clears the
            // flag.
            audioSource.time = PlaybackOffset;
        }

        private void Awake()
        {
            audioSource = gameObject.GetComponent<AudioSource>();
            audioParameters = new AudioParameters();
            audioModifier = null;
            _transform = gameObject.GetComponent<Transform>();
            playbackOffset = 0f;
            truncateTime = 0f;
            lastPlayedBackPosition = 0f;
            playbackStarted = false;
        }

        private void Update()
        {
            // A performer whose clip is missing or not ready releases itself on its first frame,
            // so the initializer passed to Retain must assign a ready clip before the next Update.
            if (!IsReadyToPlay)
            {
                audioSource.clip = null;
                Release();
                return;
            }

            // Finished is raised on every frame this holds and playbackStarted is left unchanged,
            // so listeners see it repeatedly until they stop or release the performer.
            if (IsReachedToEnd)
            {
                if (Finished != null)
                {
                    Finished(this);
                }
                return;
            }

            playbackStarted = audioSource.isPlaying;
        }
    }
}
