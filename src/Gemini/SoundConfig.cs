/*
 * Keeps on/off settings for three sound categories (bgm, se, voice) in a lazily created singleton.
 * SynchronizeSettings reads each category's value from UniWebViewPlugin, stores it in a dictionary
 * keyed by the enum name, and mirrors it into PlayerPrefs. The constructor runs a sync, so the
 * first Instance access already holds the native values. The enable and disable checks read the
 * dictionary when it exists and fall back to PlayerPrefs otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gemini
{
    public class SoundConfig
    {
        public enum EKeyNames
        {
            bgm,
            se,
            voice
        }
        
        /// <summary>
        /// In the dictionary branch, a stored value other than 0 or 1 counts as neither enabled nor
        /// disabled.
        /// </summary>
        public enum EValueNames
        {
            off = 0,
            on = 1,
        }
        
        static SoundConfig instance;
        Dictionary<string, int> settingsDictionary;
        
        SoundConfig ()
        {
            SynchronizeSettings();
        }

        public static SoundConfig Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SoundConfig();
                }
                return instance;
            }
        }

        public Dictionary<string, int> SettingsDictionary
        {
            get { return settingsDictionary; }
        } 

        /// <summary>
        /// Each call overwrites both the dictionary entry and the pref for all three categories.
        /// </summary>
        public void SynchronizeSettings ()
        {
            if (settingsDictionary == null)
            {
                settingsDictionary = new Dictionary<string, int>();
            }

            settingsDictionary[EKeyNames.bgm.ToString()] = UniWebViewPlugin.GetSoundSettings(EKeyNames.bgm.ToString());
            PlayerPrefs.SetInt (GetPrefKeyName(EKeyNames.bgm), settingsDictionary[EKeyNames.bgm.ToString()]);
            settingsDictionary[EKeyNames.se.ToString()] = UniWebViewPlugin.GetSoundSettings(EKeyNames.se.ToString());
            PlayerPrefs.SetInt (GetPrefKeyName(EKeyNames.se), settingsDictionary[EKeyNames.se.ToString()]);
            settingsDictionary[EKeyNames.voice.ToString()] = UniWebViewPlugin.GetSoundSettings(EKeyNames.voice.ToString());
            PlayerPrefs.SetInt (GetPrefKeyName(EKeyNames.voice), settingsDictionary[EKeyNames.voice.ToString()]);
        }
        
        public bool IsEnableSetting (EKeyNames targetKey)
        {
            if (settingsDictionary != null)
            {
                return settingsDictionary[targetKey.ToString()] == (int)EValueNames.on ;
            }
            else
            {
                // With no dictionary, a category that has no saved pref counts as enabled.
                return ! PlayerPrefs.HasKey(GetPrefKeyName(targetKey)) 
                    || PlayerPrefs.GetInt(GetPrefKeyName(targetKey)) == (int)EValueNames.on;
            }
        }

        public bool IsDisableSetting (EKeyNames targetKey)
        {
            if (settingsDictionary != null)
            {
                return settingsDictionary[targetKey.ToString()] == (int)EValueNames.off ;
            }
            else
            {
                // The opposite default applies here: a missing pref is not reported as disabled.
                return PlayerPrefs.HasKey(GetPrefKeyName(targetKey)) 
                    && PlayerPrefs.GetInt(GetPrefKeyName(targetKey)) == (int)EValueNames.off;
            }
        }
        
        /// <summary>
        /// For example, bgm gives "sound-config-bgm".
        /// </summary>
        public static string GetPrefKeyName (EKeyNames key)
        {
            return "sound-config-" + key.ToString();
        }
    }
}
