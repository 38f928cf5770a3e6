/*
 * Plain holder of three settable string values.
 */
namespace Gemini.Structure
{
	public class InitializeChatSdk
	{
		public string ENCRYPTED_EXTERNAL_ID { get; set; }

		public string IV { get; set; }

		public string USER_NAME { get; set; }
	}
}
