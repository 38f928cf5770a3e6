/*
 * Keeps per-session battle and wave counters and some client settings for a single-player mode,
 * exposed through a lazily created Unity component singleton. The wave counters sit in a
 * dictionary that is built on first increment. The auto-mode flag is read from PlayerPrefs once,
 * then cached and written through on set. The two notification flags re-read PlayerPrefs on every
 * access.
 */
using Gemini;
using System.Collections.Generic;
using UnityEngine;

namespace SingleCampaign
{
    public class UsoloDataStore : DataStore
    {
        public const string CLIENT_SETTING_AUTO_MODE = "usolo.battle.auto_mode";

        public const string CLIENT_SETTING_NOTIFY_BATTLE_IS_OVER_AUTO = "webview.notify.battle-is-over.auto";

        public const string CLIENT_SETTING_NOTIFY_BATTLE_IS_OVER_MANUAL = "webview.notify.battle-is-over.manual";

        private static UsoloDataStore instance = null;

        public static UsoloDataStore Instance
        {
            get
            {
                // With no instance yet, a new GameObject is made to host the component;
                // AddComponent runs Awake, which sets the field before this assignment stores the
                // same component.
                if (instance == null)
                {
                    GameObject dataStoreObject = new GameObject("dataStoreObject");
                    instance = dataStoreObject.AddComponent<UsoloDataStore>();
                }
                return instance;
            }
        }

        public int InitializeBattleCount { get; set; }

        private Dictionary<double, int> initializeWaveCount;

        /// <summary>
        /// An unseen wave id starts at 1 and each later call adds one, so three calls for wave 2.0
        /// leave a count of 3.
        /// </summary>
        public void InclimentInitializeWaveCount(double waveId)
        {
            if (initializeWaveCount == null)
            {
                initializeWaveCount = new Dictionary<double, int>();
            }
            if (initializeWaveCount.ContainsKey(waveId))
            {
                initializeWaveCount[waveId] += 1;
            }
            else
            {
                initializeWaveCount[waveId] = 1;
            }
        }

        /// <summary>
        /// Returns 0 before the first increment, for ids never counted and after a clear.
        /// </summary>
        public int GetInitializeWaveCount(double waveId)
        {
            if (initializeWaveCount != null && initializeWaveCount.ContainsKey(waveId))
            {
                return initializeWaveCount[waveId];
            }

            return 0;
        }

        /// <summary>
        /// Empties the counts but keeps the dictionary; InitializeBattleCount is not reset.
        /// </summary>
        public void ClearInitializeWaveCount()
        {
            if (initializeWaveCount != null)
            {
                initializeWaveCount.Clear();
            }
        }

        private bool? autoModeIsTurnedOn;

        public bool AutoModeIsTurnedOn
        {
            get
            {
                if (!autoModeIsTurnedOn.HasValue)
                {
                    // A missing key reads as off, and any nonzero stored int reads as on.
                    autoModeIsTurnedOn = PlayerPrefs.HasKey(CLIENT_SETTING_AUTO_MODE) && 0 != PlayerPrefs.GetInt(CLIENT_SETTING_AUTO_MODE);
                }
                return (bool)autoModeIsTurnedOn;
            }

            set
            {
                string key = CLIENT_SETTING_AUTO_MODE;
                autoModeIsTurnedOn = value;
                // The cache is updated too, so the getter does not re-read PlayerPrefs.
                PlayerPrefs.SetInt(key, value ? 1 : 0);
            }
        }

        public bool NotifyBattleIsOverWhenAutoMode
        {
            get
            {
                // Stored as a string; the flag is off only when the key is missing or holds
                // exactly "0".
                return PlayerPrefs.HasKey(CLIENT_SETTING_NOTIFY_BATTLE_IS_OVER_AUTO)
                    && !PlayerPrefs.GetString(CLIENT_SETTING_NOTIFY_BATTLE_IS_OVER_AUTO).Equals("0");
            }
        }

        public bool NotifyBattleIsOverWhenManualMode
        {
            get
            {
                return PlayerPrefs.HasKey(CLIENT_SETTING_NOTIFY_BATTLE_IS_OVER_MANUAL)
                    && !PlayerPrefs.GetString(CLIENT_SETTING_NOTIFY_BATTLE_IS_OVER_MANUAL).Equals("0");
            }
        }

        // Use this for initialization
        void Awake()
        {
            // Any component that awakes replaces the static instance.
            instance = this;
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
