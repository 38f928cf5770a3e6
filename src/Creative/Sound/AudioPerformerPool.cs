/*
 * Creates audio performers on demand as child GameObjects of this one and tracks the live ones in
 * a linked list, newest at the front, up to capacity. FindAvailableOne returns null when the pool
 * is full. StealOrFindAvailableOne first releases the oldest (FIFO) or newest (LIFO) performer to
 * make room. Each performer's Released handler removes it from the list and destroys its
 * GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Creative.Sound
{
    public class AudioPerformerPool : MonoBehaviour
    {
        private LinkedList<AudioPerformer> performingAudioPerformers;
        private Transform _transform;

        public int capacity = 5;

        public enum StealLogic
        {
            FIFO,
            LIFO,
        };

        /// <summary>
        /// Exposes the live list itself, so changes made by callers affect the pool's capacity
        /// checks.
        /// </summary>
        public LinkedList<AudioPerformer> PerformingAudio
        {
            get
            {
                return performingAudioPerformers;
            }
        }

        private AudioPerformer createEmptyAudioPerformer(Action<AudioPerformer> initializer)
        {
            GameObject gameObject = new GameObject("Creative.Sound.AudioPerformer");

            var _transform = gameObject.GetComponent<Transform>();
            _transform.parent = this._transform;

            var audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.loop = false;
            audioSource.playOnAwake = false;

            var audioPerformer = gameObject.AddComponent<AudioPerformer>();
            // The initializer runs before the performer joins the list and before its first
            // Update, where a missing clip would release it.
            audioPerformer.Retain(initializer);
            audioPerformer.Released += (x) => {
                if (performingAudioPerformers.Contains(x))
                {
                    performingAudioPerformers.Remove(x);
                }

                x.Stop();
                Destroy(x.gameObject);
            };

            performingAudioPerformers.AddFirst(audioPerformer);

            return audioPerformer;
        }

        public AudioPerformer FindAvailableOne(Action<AudioPerformer> initializer)
        {
            if (initializer == null)
            {
                throw new ArgumentNullException();
            }

            if (capacity <= performingAudioPerformers.Count)
            {
                return null;
            }

            return createEmptyAudioPerformer(initializer);
        }

        public AudioPerformer StealOrFindAvailableOne(Action<AudioPerformer> initializer, StealLogic stealFrom = StealLogic.FIFO)
        {
            if (initializer == null)
            {
                throw new ArgumentNullException();
            }

            if (performingAudioPerformers.Count < capacity)
            {
                return createEmptyAudioPerformer(initializer);
            }

            // Each Release fires the handler added in createEmptyAudioPerformer, which removes
            // that performer, so the count falls by one per pass. With capacity 5 and five live
            // performers, FIFO releases the one added first.
            while (capacity <= performingAudioPerformers.Count)
            {
                switch(stealFrom)
                {
                    case StealLogic.FIFO:
                        performingAudioPerformers.Last.Value.Release();
                        break;
                    case StealLogic.LIFO:
                        performingAudioPerformers.First.Value.Release();
                        break;
                    default:
                        throw new ArgumentException();
                }
            }

            return createEmptyAudioPerformer(initializer);
        }

        private void Awake()
        {
            performingAudioPerformers = new LinkedList<AudioPerformer>();
            _transform = gameObject.GetComponent<Transform>();
        }
    }
}
