/*
 * SoundMapper maps sound names to numeric IDs. It loads them lazily from a JSON file in persistent
 * storage, and callers can add to or override them at run time. FadeSprite raises or lowers a
 * SpriteRenderer's alpha over frames through coroutines, and Init must run first to find the
 * renderer. TitleController uses one FadeSprite as a black cover: fade out, a fixed wait, fade in,
 * then the Login scene loads. Any key press skips straight to that load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gemini {
    public static class SoundMapper {

        /// <summary>
        /// Set by initialize even when the file is missing or empty, so the load is not retried
        /// until Reset.
        /// </summary>
        private static bool initialized = false;

        private static Dictionary<string, string> soundMap = new Dictionary<string, string> ();

        /// <summary>
        /// Reads the first element of the JSON array and, for each of bgm, se and voice, copies
        /// that object's numeric entries into soundMap as text.
        /// </summary>
        static void loadSoundMapper()
        {
            if (initialized) return;

            // The map is cleared before loading, so entries added earlier would be lost. This is
            // why AddOrReplace initializes before inserting.
            soundMap.Clear();
            var path = Aries.FileManager.FileManager.GetPersistentDataPath(StringUtil.CorrectDirectorySeparator("unity_files/json/sound_mapper.json"));
            if (string.IsNullOrEmpty(path)) return;
            if (!System.IO.File.Exists(path)) return;

            string jsonString = string.Empty;
            using (var reader = new System.IO.StreamReader(path)) {
                jsonString = reader.ReadToEnd();
            }

            var jsonArray = Boomlagoon.JSON.JSONArray.Parse(jsonString);
            if (jsonArray == null || jsonArray.Length == 0) return;

            // All three categories share one map, so a name present in several keeps the value
            // from the last one: voice over se over bgm.
            foreach (var catName in new string[] { "bgm", "se", "voice" })
            {
                foreach (KeyValuePair<string, Boomlagoon.JSON.JSONValue> pair in jsonArray[0].Obj.GetObject(catName))
                {
                    // Non-numeric values are skipped.
                    if (pair.Value.Type != Boomlagoon.JSON.JSONValueType.Number) continue;
                    var key = pair.Key;
                    var val = pair.Value.Number.ToString();
                    if (soundMap.ContainsKey(key))
                    {
                        soundMap[key] = val;
                    }
                    else
                    {
                        soundMap.Add(key, val);
                    }
                }
            }
        }

        static void initialize ()
        {
            if (initialized) return;
            loadSoundMapper();
            initialized = true;
        }

        /// <summary>
        /// Empties the map and forces the next lookup to reload the file.
        /// </summary>
        public static void Reset ()
        {
            initialized = false;
            soundMap.Clear();
        }

        public static string PathToNumber (string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            // Takes the first "/digits." run in the path. For example, "sound/bgm/0012.ogg" gives
            // "0012", and a path without that pattern gives an empty string.
            var typeRegex = new System.Text.RegularExpressions.Regex(@"/(?<number>\d+)\.");
            var mat = typeRegex.Match(path);
            if (!mat.Success) return string.Empty;
            return mat.Groups["number"].ToString();
        }

	    public static void AddOrReplace (string name, string path)
	    {
	        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(path)) return;
	        // Loading first keeps a later first-time load from clearing this entry.
	        if (!initialized) initialize();
	        var val = PathToNumber(path);
	        // Paths that yield no number leave the map unchanged.
	        if (string.IsNullOrEmpty(val)) return;

	        if (soundMap.ContainsKey(name))
	        {
	            soundMap[name] = val;
	        }
	        else
	        {
	            soundMap.Add(name, val);
	        }
	    }

	    /// <summary>
	    /// Returns an empty string for an empty name or an unknown name.
	    /// </summary>
	    public static string Solve (string name)
	    {
	        if (string.IsNullOrEmpty(name)) return string.Empty;
	        if (!initialized) initialize();
	        if (!soundMap.ContainsKey(name)) return string.Empty;
	        return soundMap[name];
	    }

	    /// <summary>
	    /// A false condition returns an empty string without touching the map.
	    /// </summary>
	    public static string SolveIf (string name, bool condition)
	    {
	        if (!condition) return string.Empty;
	        return Solve(name);
	    }
	}

	public class FadeSprite : MonoBehaviour
	{

		/// <summary>
		/// Alpha change per second. Going from 1 to 0 at 0.5 takes about two seconds.
		/// </summary>
		private float FadeSpeed = 0.5f;

		private float MaxAlpha  = 1.0f;

		/// <summary>
		/// Left at its default of 0, which makes a fully transparent floor.
		/// </summary>
		private float MinAlpha;

		private SpriteRenderer TargetFadeSprite;



		/// <summary>
		/// Finds the renderer and sets it fully opaque. Both fades need this to run first, or they
		/// have no renderer to use.
		/// </summary>
		public void Init ()
		{
			TargetFadeSprite = GetComponent<SpriteRenderer>();
			if (TargetFadeSprite == null) return;

			var color = TargetFadeSprite.color;
			color.a = MaxAlpha;
			TargetFadeSprite.color = color;
		}

		/// <summary>
		/// Each frame adds FadeSpeed times the frame time to alpha until MaxAlpha is reached. The
		/// final assignment clamps any overshoot.
		/// </summary>
		public System.Collections.IEnumerator FadeIn () 
		{
			var spriteColor = TargetFadeSprite.color;
			
			while (spriteColor.a < MaxAlpha)
			{
				yield return null;

				spriteColor.a += FadeSpeed * Time.deltaTime;

				TargetFadeSprite.color = spriteColor;
			}
			spriteColor.a = MaxAlpha;

			TargetFadeSprite.color = spriteColor;
		}



		/// <summary>
		/// This mirrors FadeIn, lowering alpha toward MinAlpha and clamping it at the end.
		/// </summary>
		public System.Collections.IEnumerator FadeOut ()
		{
			var spriteColor = TargetFadeSprite.color;
			
			while (spriteColor.a > MinAlpha)
			{
				yield return null;

				spriteColor.a -= FadeSpeed * Time.deltaTime;

				TargetFadeSprite.color = spriteColor;
			}
			spriteColor.a = MinAlpha;

			TargetFadeSprite.color = spriteColor;
		}
		
	}

    /// <summary>
    /// タイトル画面用のController
    /// 最初のシーン。フェード演出の後LoginSceneに遷移する
    /// </summary>
    public class TitleController : MonoBehaviour
    {
        //--- field ---

        [SerializeField]
        FadeSprite BlackScreenCover;

		/// <summary>
		/// Kept so that a key press can stop the sequence.
		/// </summary>
		private Coroutine ShowTitleCoroutine;

        private bool IsFinished = false;

        private float FadeDuration = 3.0f;



        //--- Unity method ---

        private void Start ()
        {
    		// Init makes the cover opaque, so FadeOut starts from full black.
    		BlackScreenCover.Init();
            ShowTitleCoroutine = StartCoroutine(LoadLoginSceneAsync());
        }

        private void Update()
        {
            if (IsFinished)
            {
                // Runs on every frame once IsFinished is set, until the scene changes.
                Application.LoadLevel(GlobalDefine.ESceneNames.Login.ToString());
            }

            // A key press stops the sequence, and the load happens on the next frame's check
            // above.
            if (Input.anyKeyDown)
            {
                IsFinished = true;
                StopCoroutine(ShowTitleCoroutine);
            }
        }



        //--- public method ---

        public System.Collections.IEnumerator LoadLoginSceneAsync ()
        {
			// The total is about seven seconds: roughly two to reveal, three to wait, and two to
			// cover again.
			yield return StartCoroutine(BlackScreenCover.FadeOut());
            
			var endTime = Time.time + FadeDuration;
			while (Time.time < endTime)
			{
				yield return null;
            }

			yield return StartCoroutine(BlackScreenCover.FadeIn());
			
            IsFinished = true;
        }
    }
}
