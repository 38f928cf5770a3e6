// Stand-in of Unity's Mono runtime, not the runtime: Mono resolves encoding names such as "UTF_8"
// that .NET does not; this provider gives them, registered when the engine assembly loads.
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    sealed class MonoEncodingNames : EncodingProvider
    {
        [ModuleInitializer]
        internal static void Register() { Encoding.RegisterProvider(new MonoEncodingNames()); }

        public override Encoding GetEncoding(string name)
        {
            var dotnetName = name.Replace('_', '-');
            return dotnetName == name ? null : Encoding.GetEncoding(dotnetName);
        }

        public override Encoding GetEncoding(int codepage) { return null; }
    }
}
