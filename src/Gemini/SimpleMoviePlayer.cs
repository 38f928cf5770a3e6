using System;
using System.Collections;
using System.IO;
using Aries.FileManager;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// Plays a downloaded movie full screen, then calls onFinish.
    /// </summary>
    public class SimpleMoviePlayer : MonoBehaviour
    {
        public string movieName;
        public FullScreenMovieControlMode controlMode = FullScreenMovieControlMode.CancelOnInput;
        public Action onFinish;

        /// <summary>
        /// The movie's full path, or empty when there is no such file.
        /// </summary>
        public static string GetMoviePath(string path, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }
            var moviePath = FileManager.GetPersistentDataPath(StringUtil.CorrectDirectorySeparator(path.Trim('/') + "/" + fileName));
            return FileManager.IsFileExists(moviePath) ? moviePath : string.Empty;
        }

        /// <summary>
        /// While BGM is off, the muted movie ("name_mute.ext") where there is one.
        /// </summary>
        public static string ToAdjustMuteMoviePath(string moviePath)
        {
            if (string.IsNullOrEmpty(moviePath) || !SoundConfig.Instance.IsDisableSetting(SoundConfig.EKeyNames.bgm))
            {
                return moviePath;
            }
            var mutePath = Path.Combine(Path.GetDirectoryName(moviePath), Path.GetFileNameWithoutExtension(moviePath) + "_mute" + Path.GetExtension(moviePath));
            return FileManager.IsFileExists(mutePath) ? mutePath : moviePath;
        }

        public void Play()
        {
            StartCoroutine(play());
        }

        private IEnumerator play()
        {
            Handheld.PlayFullScreenMovie("file://" + movieName, Color.black, controlMode);
            yield return null;
            if (onFinish != null)
            {
                onFinish();
            }
        }
    }
}
