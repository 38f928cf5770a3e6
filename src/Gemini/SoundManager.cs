using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Creative.Sound;
using Aries.FileManager;

namespace Gemini
{
	/// <summary>
	/// サウンドを管理するシングルトンクラス. The singleton class to manage sounds.
	/// </summary>
	[RequireComponent(typeof(AudioListener))]
	public class SoundManager : MonoBehaviour {
		/// <summary>
		/// ルートにするゲームオブジェクトの名前. The name of root game object.
		/// </summary>
		private static readonly string rootGameObjectName = "Gemini.SoundManager";

		/// <summary>
		/// BGMの同時発音数の上限. Maximum number of playing back BGMs.
		/// </summary>
		private static readonly int clipCapacityOfBGM = 1;

		/// <summary>
		/// 効果音の同時発音数の上限. Maximum number of playing back SEs.
		/// </summary>
		private static readonly int clipCapacityOfSE = 5;

		/// <summary>
		/// 優先効果音の同時発音数の上限. Maximum number of playing back prior SEs.
		/// </summary>
		private static readonly int clipCapacityOfPriorSE = 4;

		/// <summary>
		/// ボイスの同時発音数の上限. Maximum number of playing back voices.
		/// </summary>
		private static readonly int clipCapacityOfVoice = 1;

		/// <summary>
		/// BGM発音用AudioSourceの数. Maximum number of AudioSource to play back BGM.
		/// </summary>
		private static readonly int sourceCapacityOfBGM = 1;

		/// <summary>
		/// 効果音発音用AudioSourceの数. Maximum number of AudioSource to play back SE.
		/// </summary>
		private static readonly int sourceCapacityOfSE = 5;

		/// <summary>
		/// 優先効果音発音用AudioSourceの数. Maximum number of AudioSource to play back prior SE.
		/// </summary>
		private static readonly int sourceCapacityOfPriorSE = 4;

		/// <summary>
		/// ボイス発音用AudioSourceの数. Maximum number of AudioSource to play back voice.
		/// </summary>
		private static readonly int sourceCapacityOfVoice = 1;

		/// <summary>
		/// インスタンス. Instance.
		/// </summary>
		private static SoundManager instance;

		/// <summary>
		/// シーン上にあるであろうルートにしたゲームオブジェクトを検索して返す.
		/// Retrieve the root game object on scene. If not found, create new one.
		/// </summary>
		/// <returns>ルートにしたゲームオブジェクト. The root game object.</returns>
		private static GameObject findOrCreateRootGameObject() {
			return GameObject.Find(rootGameObjectName) ?? new GameObject(rootGameObjectName);
		}

		/// <summary>
		/// シングルトンのインスタンス. Instance of the singleton class.
		/// </summary>
		/// <value>Instance.</value>
		public static SoundManager Instance {
			get {
				// AddComponent runs Awake right away, which assigns instance, so later calls
				// return the same component. Because of RequireComponent, adding this component
				// also adds an AudioListener to the root object.
				return instance ?? findOrCreateRootGameObject().AddComponent<SoundManager>();
			}
		}

		/// <summary>
		/// BGMのディクショナリ. Dictionary of BGMs.
		/// </summary>
		private Dictionary<string, SoundCatalogItem> catalogOfBGM;

		/// <summary>
		/// 効果音のディクショナリ. Dictionary of SEs.
		/// </summary>
		private Dictionary<string, SoundCatalogItem> catalogOfSE;

		/// <summary>
		/// 優先効果音のディクショナリ. Dictionary of prior SEs.
		/// </summary>
		private Dictionary<string, SoundCatalogItem> catalogOfPriorSE;

		/// <summary>
		/// ボイスのディクショナリ. Dictionary of voices.
		/// </summary>
		private Dictionary<string, SoundCatalogItem> catalogOfVoice;

		/// <summary>
		/// 発音中のBGMのディクショナリ. Dictionary of playing back BGMs.
		/// </summary>
		private Dictionary<string, PlayingBackSound> playingBackBGM;

		/// <summary>
		/// 発音中のBGMのディクショナリ. Dictionary of playing back BGMs.
		/// </summary>
		public Dictionary<string, PlayingBackSound> PlayingBackBGM {
			get {
				return playingBackBGM;
			}
		}

		/// <summary>
		/// 発音中の効果音のディクショナリ. Dictionary of playing back SEs.
		/// </summary>
		private Dictionary<string, PlayingBackSound> playingBackSE;

		/// <summary>
		/// 発音中の効果音のディクショナリ. Dictionary of playing back SEs.
		/// </summary>
		public Dictionary<string, PlayingBackSound> PlayingBackSE {
			get {
				return playingBackSE;
			}
		}

		/// <summary>
		/// 発音中の優先効果音のディクショナリ. Dictionary of playing back prior SEs.
		/// </summary>
		private Dictionary<string, PlayingBackSound> playingBackPriorSE;

		/// <summary>
		/// 発音中の優先効果音のディクショナリ. Dictionary of playing back prior SEs.
		/// </summary>
		public Dictionary<string, PlayingBackSound> PlayingBackPriorSE {
			get {
				return playingBackPriorSE;
			}
		}

		/// <summary>
		/// 発音中のボイスのディクショナリ. Dictionary of playing back voices.
		/// </summary>
		private Dictionary<string, PlayingBackSound> playingBackVoice;

		/// <summary>
		/// 発音中のボイスのディクショナリ. Dictionary of playing back voices.
		/// </summary>
		public Dictionary<string, PlayingBackSound> PlayingBackVoice {
			get {
				return playingBackVoice;
			}
		}

		/// <summary>
		/// BGM再生用の AudioClip のプール. Pool of AudioClip for playback BGM.
		/// </summary>
		private AudioClipPool audioClipPoolOfBGM;

		/// <summary>
		/// 効果音再生用の AudioClip のプール. Pool of AudioClip for playback SE.
		/// </summary>
		private AudioClipPool audioClipPoolOfSE;

		/// <summary>
		/// 優先効果音再生用の AudioClip のプール. Pool of AudioClip for playback prior SE.
		/// </summary>
		private AudioClipPool audioClipPoolOfPriorSE;

		/// <summary>
		/// ボイス再生用の AudioClip のプール. Pool of AudioClip for playback voice.
		/// </summary>
		private AudioClipPool audioClipPoolOfVoice;

		/// <summary>
		/// BGM再生用 AudioSource のプール. Pool of AudioSource for playback BGM.
		/// </summary>
		private AudioPerformerPool audioPerformerPoolOfBGM;

		/// <summary>
		/// 効果音再生用 AudioSource のプール. Pool of AudioSource for playback SE.
		/// </summary>
		private AudioPerformerPool audioPerformerPoolOfSE;

		/// <summary>
		/// 優先効果音再生用 AudioSource のプール. Pool of AudioSource for playback prior SE.
		/// </summary>
		private AudioPerformerPool audioPerformerPoolOfPriorSE;

		/// <summary>
		/// ボイス再生用 AudioSource のプール. Pool of AudioSource for playback voice.
		/// </summary>
		private AudioPerformerPool audioPerformerPoolOfVoice;

		/// <summary>
		/// 最後に再生したBGMの名前. The name of the last-played BGM.
		/// </summary>
		private string lastPlayedBackNameOfBGM;

		/// <summary>
		/// ボイスで下げる前のBGMの音量. BGM volumes before voice ducking.
		/// </summary>
		private Dictionary<AudioSource, float> volumesBeforeDucking = new Dictionary<AudioSource, float>();

		/// <summary>
		/// 実行中のダッキングの数. Number of duckings in progress.
		/// </summary>
		private int duckingCount;

		/// <summary>
		/// 最後に再生したBGMの名前. The name of the last-played BGM.
		/// </summary>
		public string LastPlayedBackNameOfBGM {
			get {
				return lastPlayedBackNameOfBGM;
			}
		}

		/// <summary>
		/// AudioSourceプールを準備する. Setup audio source pool.
		/// </summary>
		/// <returns>AudioSourceプール. Pool of AudioSource.</returns>
		/// <param name="name">name. プール用の GameObject の名前.</param>
		/// <param name="capacity">capacity. プールすることの出来る数.</param>
		private AudioClipPool setupAudioClipPool(string name, int capacity) {
			GameObject pool = new GameObject(name);
			Transform poolTrans = pool.GetComponent<Transform>();
			poolTrans.parent = gameObject.GetComponent<Transform>();
			AudioClipPool acPool = pool.AddComponent<AudioClipPool>();
			acPool.capacity = capacity;
			return acPool;
		}

		/// <summary>
		/// AudioSourceプールを準備する. Setup audio source pool.
		/// </summary>
		/// <returns>AudioSourceプール. Pool of AudioSource.</returns>
		/// <param name="name">name. プール用の GameObject の名前.</param>
		/// <param name="capacity">capacity. プールすることの出来る数.</param>
		private AudioPerformerPool setupAudioPerformerPool(string name, int capacity) {
			GameObject pool = new GameObject(name);
			Transform poolTrans = pool.GetComponent<Transform>();
			poolTrans.parent = gameObject.GetComponent<Transform>();
			AudioPerformerPool aspPool = pool.AddComponent<AudioPerformerPool>();
			aspPool.capacity = capacity;
			return aspPool;
		}

		/// <summary>
		/// AudioListerを準備する. Setup audio listener.
		/// </summary>
		private void setupAudioListener() {
			// Relies on RequireComponent having put an AudioListener on the root object;
			// GetComponent would otherwise return null here.
			findOrCreateRootGameObject().GetComponent<AudioListener>().enabled = true;
		}
		public void SetupAudioListener() {
			setupAudioListener();
		}

		/// <summary>
		/// 全てのBGMを再生中ならば止めて破棄する. Release all BGM performers (AudioSources) if they are playing back.
		/// </summary>
		private void supressAllBGM() {
			if (playingBackBGM.Count == 0) {
				return;
			}
			// Keys are copied first because Stop and Release can fire the Released handler, which
			// removes entries from playingBackBGM while this loop runs.
			List<string> readyToDelete = new List<string>();
			foreach (string key in playingBackBGM.Keys) {
				readyToDelete.Add(key);
			}
			foreach (string key in readyToDelete) {
				// The entry may already be gone if an earlier Release removed it through its
				// Released handler.
				if (playingBackBGM.ContainsKey(key)) {
					playingBackBGM[key].AudioPerformer.Stop ();
					playingBackBGM [key].AudioPerformer.Release ();
				}
			}

			// Clears any entries whose Released handler did not remove them.
			playingBackBGM.Clear();
		}

		/// <summary>
		/// 全ての効果音を再生中ならば止めて破棄する. Release all SE performers (AudioSources) if they are playing back.
		/// </summary>
		private void supressAllSE() {
			if (playingBackSE.Count == 0) {
				return;
			}
			// Copied for the same reason as in supressAllBGM: Released handlers change
			// playingBackSE during the loop.
			List<string> readyToDelete = new List<string>();
			foreach (string key in playingBackSE.Keys) {
				readyToDelete.Add(key);
			}
			foreach (string key in readyToDelete) {
				if (playingBackSE.ContainsKey(key)) {
					playingBackSE[key].AudioPerformer.Stop ();
					playingBackSE [key].AudioPerformer.Release ();
				}
			}

			playingBackSE.Clear();
		}

		/// <summary>
		/// 全ての優先効果音を再生中ならば止めて破棄する. Release all prior SE performers (AudioSources) if they are playing back.
		/// </summary>
		private void supressAllPriorSE() {
			if (playingBackPriorSE.Count == 0) {
				return;
			}
			// Copied because Released handlers remove entries from playingBackPriorSE while this
			// loop runs.
			List<string> readyToDelete = new List<string>();
			foreach (string key in playingBackPriorSE.Keys) {
				readyToDelete.Add(key);
			}
			foreach (string key in readyToDelete) {
				if (playingBackPriorSE.ContainsKey(key)) {
					playingBackPriorSE[key].AudioPerformer.Stop ();
					playingBackPriorSE [key].AudioPerformer.Release ();
				}
			}

			playingBackPriorSE.Clear();
		}

		/// <summary>
		/// 全てのボイスを再生中ならば止めて破棄する. Release all voice performers (AudioSources) if they are playing back.
		/// </summary>
		private void supressAllVoice() {
			if (playingBackVoice.Count == 0) {
				return;
			}
			// Copied because Released handlers remove entries from playingBackVoice while this
			// loop runs.
			List<string> readyToDelete = new List<string>();
			foreach (string key in playingBackVoice.Keys) {
				readyToDelete.Add(key);
			}
			foreach (string key in readyToDelete) {
				if (playingBackVoice.ContainsKey(key)) {
					playingBackVoice[key].AudioPerformer.Stop ();
					playingBackVoice [key].AudioPerformer.Release ();
				}
			}

			playingBackVoice.Clear();
		}

		/// <summary>
		/// BGMのカタログを追加する. Add a BGM to catalog.
		/// </summary>
		/// <param name="catalog">追加するカタログ. The catalog to be added.</param>
		public void RegisterCatalogOfBGM(List<SoundCatalogItem> catalog) {
			// Playing BGM is stopped before the empty check, so a null or empty list still
			// silences BGM but leaves the catalog as it was.
			supressAllBGM();
			if (catalog == null || catalog.Count == 0) {
				return;
			}
			foreach (SoundCatalogItem item in catalog) {
				// A name already in the catalog is replaced, so the later item wins, including a
				// duplicate inside the same list.
				if (catalogOfBGM.ContainsKey(item.Name)) {
					catalogOfBGM.Remove (item.Name);
				}
				catalogOfBGM.Add(item.Name, item);
			}
		}

		/// <summary>
		/// 効果音のカタログを追加する. Add SEs to catalog.
		/// </summary>
		/// <param name="catalog">追加するカタログ. The catalog to be added.</param>
		public void RegisterCatalogOfSE(List<SoundCatalogItem> catalog) {
			// Stops all SE even when the list turns out to be empty.
			supressAllSE();
			if (catalog == null || catalog.Count == 0) {
				return;
			}
			foreach (SoundCatalogItem item in catalog) {
				if (catalogOfSE.ContainsKey(item.Name)) {
					catalogOfSE.Remove (item.Name);
				}
				catalogOfSE.Add(item.Name, item);
			}
		}

		/// <summary>
		/// 優先効果音のカタログを追加する. Add prior SEs to catalog.
		/// </summary>
		/// <param name="catalog">追加するカタログ. The catalog to be added.</param>
		public void RegisterCatalogOfPriorSE(List<SoundCatalogItem> catalog) {
			// Stops all prior SE even when the list turns out to be empty.
			supressAllPriorSE();
			if (catalog == null || catalog.Count == 0) {
				return;
			}
			foreach (SoundCatalogItem item in catalog) {
				if (catalogOfPriorSE.ContainsKey(item.Name)) {
					catalogOfPriorSE.Remove (item.Name);
				}
				catalogOfPriorSE.Add(item.Name, item);
			}
		}

		/// <summary>
		/// ボイスのカタログを追加する. Add voices to catalog.
		/// </summary>
		/// <param name="catalog">追加するカタログ. The catalog to be added.</param>
		public void RegisterCatalogOfVoice(List<SoundCatalogItem> catalog) {
			// Stops all voices even when the list turns out to be empty.
			supressAllVoice();
			if (catalog == null || catalog.Count == 0) {
				return;
			}
			foreach (SoundCatalogItem item in catalog) {
				if (catalogOfVoice.ContainsKey(item.Name)) {
					catalogOfVoice.Remove (item.Name);
				}
				catalogOfVoice.Add(item.Name, item);
			}
		}

		/// <summary>
		/// 音の情報を登録する. Register sounds to catalog.
		/// </summary>
		/// <param name="resourceInfoList">resourceInfoのリスト. The list of resourceInfo.</param>
		public void RegisterCatalog(List<Structure.ResourceInfo> resourceInfoList) {
			if (resourceInfoList == null || resourceInfoList.Count == 0) {
				return;
			}
			List<SoundCatalogItem> catalogBGM = new List<SoundCatalogItem>();
			List<SoundCatalogItem> catalogSE = new List<SoundCatalogItem>();
			List<SoundCatalogItem> catalogPriorSE = new List<SoundCatalogItem>();
			List<SoundCatalogItem> catalogVoice = new List<SoundCatalogItem>();
			foreach (Structure.ResourceInfo target in resourceInfoList) {
				string path = target.source;
				// Only paths containing "/sound/" are used; null or empty sources are skipped.
				if (string.IsNullOrEmpty (path) || !path.Contains ("/sound/")) {	// sound以下のディレクトリにあるのもの以外は処理しない. Ignore except of path in sound.
					continue;
				}
				string number = SoundMapper.PathToNumber (path);
				string name = FileManager.GetPersistentDataPath (StringUtil.CorrectDirectorySeparator (path));
				if (string.IsNullOrEmpty (number) || string.IsNullOrEmpty (name)) {
					continue;
				}
				// These checks are not exclusive, so a path matching more than one folder goes
				// into more than one catalog.
				if (path.Contains ("/bgm/")) {
					catalogBGM.Add (new SoundCatalogItem (number, name));
				}
				// Every SE is registered in both the SE and the prior SE catalog under the same
				// number, so either PlaySE or PlayPriorSE can play it.
				if (path.Contains ("/se/")) {
					catalogSE.Add (new SoundCatalogItem (number, name));
					catalogPriorSE.Add (new SoundCatalogItem (number, name));
				}
				if (path.Contains ("/voice/")) {
					catalogVoice.Add (new SoundCatalogItem (number, name));
				}
			}
			// All four registrations always run, so every category's playing sounds are stopped
			// even when its list is empty.
			RegisterCatalogOfBGM (catalogBGM);
			RegisterCatalogOfSE (catalogSE);
			RegisterCatalogOfPriorSE (catalogPriorSE);
			RegisterCatalogOfVoice (catalogVoice);
		}

		/// <summary>
		/// BGMの再生. Play BGM.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to play.</param>
		public void PlayBGM(string name, bool infiniteLoop = true) {
			if (SoundConfig.Instance.IsDisableSetting (SoundConfig.EKeyNames.bgm)) {
				return;
			}
			if (string.IsNullOrEmpty(name) || !catalogOfBGM.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfBGM [name];
			// Unlike SE and voice, a BGM that is already playing is not restarted; only the
			// last-played name is updated.
			if (playingBackBGM.ContainsKey (catalog.Name)) {	// 既に再生中であれば, 何もしない. If already playing back, do nothing.
				lastPlayedBackNameOfBGM = catalog.Name;	// 現在再生中のBGMの名前を記録しておく. Remember playing back BGM name.
				return;
			}

			var pool = audioClipPoolOfBGM;
			var filePath = catalog.Path;

			// The callback may run after loading finishes, so the playing-back state is checked
			// again inside it.
			pool.FindOrLoadOne(filePath, clip =>
				{
					var config = SoundAttribute.FindItem(name);
					// BGM has one source, so FIFO stealing makes a new BGM take over the source of
					// the one currently playing.
					var performer = audioPerformerPoolOfBGM.StealOrFindAvailableOne(x => {
						x.AudioSource.clip = clip;
						x.AudioSource.loop = infiniteLoop;
						x.PlaybackOffset = config.Offset;
						x.TruncateTime = config.Truncate;
					}, AudioPerformerPool.StealLogic.FIFO);
					var playingBack = new PlayingBackSound(performer, catalog, infiniteLoop);
					// Replaces any entry added for this name while the clip was loading, so Add
					// does not throw on a duplicate key.
					if (playingBackBGM.ContainsKey(catalog.Name)) {
						playingBackBGM.Remove (catalog.Name);
					}
					playingBackBGM.Add (catalog.Name, playingBack);
					performer.Finished += x =>
						{
							// On a looped BGM, each finish rewinds to the configured offset, so
							// later loops start at the offset, not at zero.
							if (infiniteLoop)
							{
								if (x.AudioSource != null)
								{
									x.AudioSource.time = x.PlaybackOffset;
								}
							}
							else
							{
								x.Release();
							}
						};
					// Removes the entry when the performer is released, so playingBackBGM holds
					// only live performers. This is what the supress methods depend on.
					performer.Released += x =>
						{
							if (playingBackBGM.ContainsKey(catalog.Name))
							{
								playingBackBGM.Remove(catalog.Name);
							}
						};
					performer.Play();
					// Recorded only after Play, so a failed load leaves the previous name in
					// place.
					lastPlayedBackNameOfBGM = catalog.Name;	// 現在再生中のBGMの名前を記録しておく. Remember playing back BGM name.
				},
				error =>
				{
					Debug.LogWarning("Gemini.SoundManager: " + error);
				});
		}

		/// <summary>
		/// 効果音の再生. Play SE.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to play.</param>
		public void PlaySE(string name) {
			if (SoundConfig.Instance.IsDisableSetting (SoundConfig.EKeyNames.se)) {
				return;
			}
			if (string.IsNullOrEmpty(name) || !catalogOfSE.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfSE [name];
			// A sound that is already playing is stopped and then played again from the start.
			if (playingBackSE.ContainsKey (catalog.Name)) {	// 既に再生中であれば. When found, only stop.
				StopSE (catalog.Name);
			}

			var pool = audioClipPoolOfSE;
			var filePath = catalog.Path;

			pool.FindOrLoadOne(filePath, clip =>
				{
					var performer = audioPerformerPoolOfSE.StealOrFindAvailableOne(x =>
						{
							x.AudioSource.clip = clip;
							x.AudioSource.loop = false;
						}, AudioPerformerPool.StealLogic.FIFO);
					var playingBack = new PlayingBackSound(performer, catalog, false);
					if (playingBackSE.ContainsKey(catalog.Name)) {
						playingBackSE.Remove (catalog.Name);
					}
					playingBackSE.Add (catalog.Name, playingBack);
					// One-shot sounds give their source back to the pool as soon as they finish.
					performer.Finished += x => x.Release();
					performer.Released += x =>
						{
							if (playingBackSE.ContainsKey(catalog.Name))
							{
								playingBackSE.Remove(catalog.Name);
							}
						};
					performer.Play();
				},
				error =>
				{
					Debug.LogWarning("Gemini.SoundManager: " + error);
				});
		}

		/// <summary>
		/// 優先効果音の再生. Play prior SE.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to play.</param>
		public void PlayPriorSE(string name) {
			if (SoundConfig.Instance.IsDisableSetting (SoundConfig.EKeyNames.se)) {
				return;
			}
			if (string.IsNullOrEmpty(name) || !catalogOfPriorSE.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfPriorSE [name];
			if (playingBackPriorSE.ContainsKey (catalog.Name)) {	// 既に再生中であれば. When found, only stop.
				StopPriorSE (catalog.Name);
			}

			var pool = audioClipPoolOfPriorSE;
			var filePath = catalog.Path;

			pool.FindOrLoadOne(filePath, clip =>
				{
					var performer = audioPerformerPoolOfPriorSE.StealOrFindAvailableOne(x =>
						{
							x.AudioSource.clip = clip;
							x.AudioSource.loop = false;
							// In Unity, priority 0 is the most important, so these sources are the
							// last ones the engine drops when it runs out of voices.
							x.AudioSource.priority = 0;	// 優先音
						}, AudioPerformerPool.StealLogic.FIFO);
					var playingBack = new PlayingBackSound(performer, catalog, false);
					if (playingBackPriorSE.ContainsKey(catalog.Name)) {
						playingBackPriorSE.Remove (catalog.Name);
					}
					playingBackPriorSE.Add (catalog.Name, playingBack);
					performer.Finished += x => x.Release();
					performer.Released += x =>
						{
							if (playingBackPriorSE.ContainsKey(catalog.Name))
							{
								playingBackPriorSE.Remove(catalog.Name);
							}
						};
					performer.Play();
				},
				error =>
				{
					Debug.LogWarning("Gemini.SoundManager: " + error);
				});
		}

		/// <summary>
		/// ボイスの再生中だけBGMが下がるアニメーションを行う.
		/// Do music volume ducking while voice plays.
		/// </summary>
		/// <param name="performer">AudioPerformer.</param>
		/// <param name="fadedOutVolume">Faded out volume.</param>
		/// <param name="fadeDuration">Fade duration.</param>
		private IEnumerator PlayVoiceWithDucking(AudioPerformer performer, float fadedOutVolume, float fadeDuration)
		{
			// A missing performer or one not ready to play ends the coroutine before the filter or
			// volume is changed.
			if (performer == null || !performer.IsReadyToPlay)
			{
				yield break;
			}
			// The BGM is muffled for the whole voice line and unmuffled only at the end of the
			// coroutine.
			AttachLowPassFilter (filter => {
				filter.cutoffFrequency = 2000.0f;
			});
			// The voice starts halfway through the fade-out, so it overlaps the lowered BGM.
			performer.PlayDelayed(fadeDuration/2);

			// Perform volume transition in high-frequency.
			const float toVolume = 1.0f;
			float fadingTime = performer.AudioSource.clip.length;
			float transitionDuration = fadeDuration;
			float updatingInterval = 0.05f;
			if (duckingCount++ == 0)
			{
				foreach (PlayingBackSound saving in playingBackBGM.Values)
				{
					volumesBeforeDucking[saving.AudioPerformer.AudioSource] = saving.AudioPerformer.AudioSource.volume;
				}
			}
			float countStartTime = UnityEngine.Time.time;
			while (UnityEngine.Time.time - countStartTime < transitionDuration)
			{
				// The step fades the volume from 1.0 to fadedOutVolume in about transitionDuration
				// / updatingInterval steps. With 0.2 and 0.25 from PlayVoice, that is (1.0 - 0.2)
				// / (0.25 / 0.05) = 0.16 per step over about 5 steps. The step is subtracted from
				// each BGM's current volume and clamped to 0..1.
				float delta = (toVolume - fadedOutVolume) / (transitionDuration / updatingInterval);
				foreach (PlayingBackSound playingBack in playingBackBGM.Values)
				{
					playingBack.AudioPerformer.AudioSource.volume = Mathf.Clamp01(playingBack.AudioPerformer.AudioSource.volume - delta);
				}
				yield return new WaitForSeconds(updatingInterval);
			}
			// The BGM stays lowered until the voice stops performing.
			while (performer.IsPerforming)
			{
				yield return null;
			}

			// Fading in.
			updatingInterval = 0.05f;
			transitionDuration = fadeDuration;
			countStartTime = UnityEngine.Time.time;
			while (UnityEngine.Time.time - countStartTime < transitionDuration)
			{
				// The same step is added back, so the BGM returns toward its level before ducking.
				// Clamp01 keeps it at or below 1.
				float delta = (toVolume - fadedOutVolume) / (transitionDuration / updatingInterval);
				foreach (PlayingBackSound playingBack in playingBackBGM.Values)
				{
					playingBack.AudioPerformer.AudioSource.volume = Mathf.Clamp01(playingBack.AudioPerformer.AudioSource.volume + delta);
				}
				yield return new WaitForSeconds(updatingInterval);
			}

			if (--duckingCount == 0)
			{
				foreach (KeyValuePair<AudioSource, float> saved in volumesBeforeDucking)
				{
					if (saved.Key != null)
					{
						saved.Key.volume = saved.Value;
					}
				}
				volumesBeforeDucking.Clear();
			}

			DetachLowPassFilter ();
		}

		/// <summary>
		/// ボイスの再生. Play Voice.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to play.</param>
		public void PlayVoice(string name) {
			if (SoundConfig.Instance.IsDisableSetting (SoundConfig.EKeyNames.voice)) {
				return;
			}
			if (string.IsNullOrEmpty(name) || !catalogOfVoice.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfVoice [name];
			if (playingBackVoice.ContainsKey (catalog.Name)) {	// 既に再生中であれば. When found, only stop.
				StopVoice (catalog.Name);
			}

			var pool = audioClipPoolOfVoice;
			var filePath = catalog.Path;

			pool.FindOrLoadOne(filePath, clip =>
				{
					var performer = audioPerformerPoolOfVoice.StealOrFindAvailableOne(x =>
						{
							x.AudioSource.clip = clip;
							x.AudioSource.loop = false;
						}, AudioPerformerPool.StealLogic.FIFO);
					var playingBack = new PlayingBackSound(performer, catalog, false);
					if (playingBackVoice.ContainsKey(catalog.Name)) {
						playingBackVoice.Remove (catalog.Name);
					}
					playingBackVoice.Add (catalog.Name, playingBack);
					performer.Finished += x => x.Release();
					performer.Released += x =>
						{
							if (playingBackVoice.ContainsKey(catalog.Name))
							{
								playingBackVoice.Remove(catalog.Name);
							}
						};
					// The voice is started by the ducking coroutine instead of by calling Play
					// directly. The arguments are the ducked BGM volume (0.2) and the fade length
					// in seconds (0.25).
					StartCoroutine(PlayVoiceWithDucking (performer,0.2f,0.25f));
				},
				error =>
				{
					Debug.LogWarning("Gemini.SoundManager: " + error);
				});
		}

		/// <summary>
		/// BGMの一時停止. Pouse BGM.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to pause.</param>
		public void PauseBGM(string name) {
			// Pause does not check the sound settings, so a BGM can be paused even when BGM is
			// disabled.
			if (string.IsNullOrEmpty(name) || !catalogOfBGM.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfBGM [name];
			if (!playingBackBGM.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackBGM [catalog.Name].AudioPerformer;
			performer.Pause ();
		}

		/// <summary>
		/// 効果音の一時停止. Pouse SE.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to pause.</param>
		public void PauseSE(string name) {
			if (string.IsNullOrEmpty(name) || !catalogOfSE.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfSE [name];
			if (!playingBackSE.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackSE [catalog.Name].AudioPerformer;
			performer.Pause ();
		}

		/// <summary>
		/// 優先効果音の一時停止. Pouse prior SE.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to pause.</param>
		public void PausePriorSE(string name) {
			if (string.IsNullOrEmpty(name) || !catalogOfPriorSE.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfPriorSE [name];
			if (!playingBackPriorSE.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackPriorSE [catalog.Name].AudioPerformer;
			performer.Pause ();
		}

		/// <summary>
		/// ボイスの一時停止. Pouse voice.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to pause.</param>
		public void PauseVoice(string name) {
			if (string.IsNullOrEmpty(name) || !catalogOfVoice.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfVoice [name];
			if (!playingBackVoice.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackVoice [catalog.Name].AudioPerformer;
			performer.Pause ();
		}

		/// <summary>
		/// BGMの再開. Resume BGM.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to resume.</param>
		public void ResumeBGM(string name) {
			// Resume is blocked while the setting is disabled, so a paused BGM stays paused until
			// it is enabled again.
			if (SoundConfig.Instance.IsDisableSetting (SoundConfig.EKeyNames.bgm)) {
				return;
			}
			if (string.IsNullOrEmpty(name) || !catalogOfBGM.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfBGM [name];
			if (!playingBackBGM.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackBGM [catalog.Name].AudioPerformer;
			performer.Resume ();
		}

		/// <summary>
		/// 効果音の再開. Resume SE.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to resume.</param>
		public void ResumeSE(string name) {
			if (SoundConfig.Instance.IsDisableSetting (SoundConfig.EKeyNames.se)) {
				return;
			}
			if (string.IsNullOrEmpty(name) || !catalogOfSE.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfSE [name];
			if (!playingBackSE.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackSE [catalog.Name].AudioPerformer;
			performer.Resume ();
		}

		/// <summary>
		/// 優先効果音の再開. Resume prior SE.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to resume.</param>
		public void ResumePriorSE(string name) {
			// Prior SE share the SE setting key, as in PlayPriorSE.
			if (SoundConfig.Instance.IsDisableSetting (SoundConfig.EKeyNames.se)) {
				return;
			}
			if (string.IsNullOrEmpty(name) || !catalogOfPriorSE.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfPriorSE [name];
			if (!playingBackPriorSE.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackPriorSE [catalog.Name].AudioPerformer;
			performer.Resume ();
		}

		/// <summary>
		/// ボイスの再開. Resume voice.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to resume.</param>
		public void ResumeVoice(string name) {
			if (SoundConfig.Instance.IsDisableSetting (SoundConfig.EKeyNames.voice)) {
				return;
			}
			if (string.IsNullOrEmpty(name) || !catalogOfVoice.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfVoice [name];
			if (!playingBackVoice.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackVoice [catalog.Name].AudioPerformer;
			performer.Resume ();
		}

		/// <summary>
		/// BGMの停止. Stop BGM.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to stop.</param>
		public void StopBGM(string name) {
			if (string.IsNullOrEmpty(name) || !catalogOfBGM.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfBGM [name];
			if (!playingBackBGM.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackBGM [catalog.Name].AudioPerformer;
			// Release fires the Released handler, which removes the entry from playingBackBGM.
			performer.Stop ();
			performer.Release ();
		}

		/// <summary>
		/// 効果音の停止. Stop SE.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to stop.</param>
		public void StopSE(string name) {
			if (string.IsNullOrEmpty(name) || !catalogOfSE.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfSE [name];
			if (!playingBackSE.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackSE [catalog.Name].AudioPerformer;
			performer.Stop ();
			// Release fires the Released handler, which removes the entry from playingBackSE.
			performer.Release ();
		}

		/// <summary>
		/// 優先効果音の停止. Stop prior SE.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to stop.</param>
		public void StopPriorSE(string name) {
			if (string.IsNullOrEmpty(name) || !catalogOfPriorSE.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfPriorSE [name];
			if (!playingBackPriorSE.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackPriorSE [catalog.Name].AudioPerformer;
			performer.Stop ();
			performer.Release ();
		}

		/// <summary>
		/// ボイスの停止. Stop voice.
		/// </summary>
		/// <param name="name">カタログに登録されている名前. The name of catalog to stop.</param>
		public void StopVoice(string name) {
			if (string.IsNullOrEmpty(name) || !catalogOfVoice.ContainsKey(name)) {
				return;
			}
			SoundCatalogItem catalog = catalogOfVoice [name];
			if (!playingBackVoice.ContainsKey (catalog.Name)) {
				return;
			}
			AudioPerformer performer = playingBackVoice [catalog.Name].AudioPerformer;
			performer.Stop ();
			performer.Release ();
		}

		/// <summary>
		/// 特殊効果を付与する. Attach special effect.
		/// </summary>
		/// <param name="initializer">initializer. オーディオフィルターを初期化するコールバック. Callback to initialize the audio filter.</param>
		public void AttachLowPassFilter(Action<AudioLowPassFilter> initializer = null) {
			// Only BGM sources get the filter. The initializer runs only on filters created here.
			foreach (PlayingBackSound playingBack in playingBackBGM.Values) {
				var filter = playingBack.AudioPerformer.AudioSource.gameObject.GetComponent<AudioLowPassFilter> ();
				if (filter != null) {
					return;
				}
				filter = playingBack.AudioPerformer.AudioSource.gameObject.AddComponent<AudioLowPassFilter> ();
				if (initializer != null) {
					initializer (filter);
				}
			}
		}

		/// <summary>
		/// 特殊効果を削除する. Detach special effect.
		/// </summary>
		public void DetachLowPassFilter() {
			// Removes the filter from every playing BGM source. Destroy takes effect at the end of
			// the frame.
			foreach (PlayingBackSound playingBack in playingBackBGM.Values) {
				var filter = playingBack.AudioPerformer.AudioSource.gameObject.GetComponent<AudioLowPassFilter> ();
				if (filter != null) {
					Destroy (filter);
				}
			}
		}

		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake() {
			// Set before anything else so the Instance getter returns this object rather than
			// adding another component.
			instance = this;	// Singleton

			catalogOfBGM = new Dictionary<string, SoundCatalogItem>();
			catalogOfSE = new Dictionary<string, SoundCatalogItem>();
			catalogOfPriorSE = new Dictionary<string, SoundCatalogItem>();
			catalogOfVoice = new Dictionary<string, SoundCatalogItem>();
			playingBackBGM = new Dictionary<string, PlayingBackSound>();
			playingBackSE = new Dictionary<string, PlayingBackSound>();
			playingBackPriorSE = new Dictionary<string, PlayingBackSound>();
			playingBackVoice = new Dictionary<string, PlayingBackSound>();
			// Each pool is a child GameObject of this object, so it lives and dies with the
			// manager.
			audioClipPoolOfBGM = setupAudioClipPool("Creative.Sound.AudioClipPool.BGM", clipCapacityOfBGM);
			audioClipPoolOfSE = setupAudioClipPool("Creative.Sound.AudioClipPool.SE", clipCapacityOfSE);
			audioClipPoolOfPriorSE = setupAudioClipPool("Creative.Sound.AudioClipPool.PriorSE", clipCapacityOfPriorSE);
			audioClipPoolOfVoice = setupAudioClipPool("Creative.Sound.AudioClipPool.Voice", clipCapacityOfVoice);
			audioPerformerPoolOfBGM = setupAudioPerformerPool("Creative.Sound.AudioPerformerPool.BGM", sourceCapacityOfBGM);
			audioPerformerPoolOfSE = setupAudioPerformerPool("Creative.Sound.AudioPerformerPool.SE", sourceCapacityOfSE);
			audioPerformerPoolOfPriorSE = setupAudioPerformerPool("Creative.Sound.AudioPerformerPool.PriorSE", sourceCapacityOfPriorSE);
			audioPerformerPoolOfVoice = setupAudioPerformerPool("Creative.Sound.AudioPerformerPool.Voice", sourceCapacityOfVoice);

			lastPlayedBackNameOfBGM = string.Empty;

			// Keeps the manager alive across scene loads, so catalogs, pools and playing sounds
			// survive scene changes.
			DontDestroyOnLoad (instance);
		}
	}
}
