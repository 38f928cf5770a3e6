/*
 * Read-only record of a sound that is playing: the AudioPerformer doing the playback, the catalog
 * entry being played and whether it loops without end, all fixed by the constructor.
 */
using Creative.Sound;

namespace Gemini
{
	public class PlayingBackSound
	{
		private readonly AudioPerformer audioPerformer;
		private readonly SoundCatalogItem catalogItem;
		/// <summary>
		/// True means the sound repeats until stopped rather than ending once.
		/// </summary>
		private readonly bool infiniteLoop;

		public PlayingBackSound(AudioPerformer audioPerformer, SoundCatalogItem catalogItem, bool infiniteLoop)
		{
			this.audioPerformer = audioPerformer;
			this.catalogItem = catalogItem;
			this.infiniteLoop = infiniteLoop;
		}

		public AudioPerformer AudioPerformer
		{
			get { return audioPerformer; }
		}

		public SoundCatalogItem CatalogItem
		{
			get { return catalogItem; }
		}

		public bool IsInfiniteLoop
		{
			get { return infiniteLoop; }
		}
	}
}
