/*
 * Read-only pair of float timing values, offset and truncate, describing one sound. The shared
 * Default instance (0.01, 0.15) is what SoundAttribute returns when no entry matches.
 */
namespace Gemini
{
	public class SoundAttributeItem
	{
		private static SoundAttributeItem defaultValue = new SoundAttributeItem(0.01f, 0.15f);
		public static SoundAttributeItem Default
		{
			get { return defaultValue; }
		}

		private readonly float offset;
		private readonly float truncate;

		public SoundAttributeItem()
		{
			this.offset = 0.0f;
			this.truncate = 0.0f;
		}

		public SoundAttributeItem(float offset, float truncate)
		{
			this.offset = offset;
			this.truncate = truncate;
		}

		public float Offset
		{
			get { return offset; }
		}

		public float Truncate
		{
			get { return truncate; }
		}
	}
}
