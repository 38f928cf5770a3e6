/*
 * ScriptableObject base for response types; every constructor here ignores its argument, leaving
 * payload handling to derived classes.
 */
using UnityEngine;

namespace Aries.Http
{
    public class ResBase : ScriptableObject
    {
        public ResBase()
        {
        }

        public ResBase(string data)
        {
        }

        public ResBase(byte[] data)
        {
        }

        public ResBase(AssetBundle data)
        {
        }

        public ResBase(Texture2D data)
        {
        }
    }
}
