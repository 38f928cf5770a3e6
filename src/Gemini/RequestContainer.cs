using System;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// One HTTP request of WWWClient: how its WWW is made, whether it may be retried and its timeout.
    /// </summary>
    public class RequestContainer : MonoBehaviour
    {
        public bool IsRetry;
        public Func<WWW> WWWCreateFunc;
        public float TimeoutSec;
    }
}
