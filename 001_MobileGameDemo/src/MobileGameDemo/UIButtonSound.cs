/*
 * Stores mForceOnClickSoundType, defaulting to int.MaxValue, for other code to read.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class UIButtonSound : MonoBehaviour
    {
        public int mForceOnClickSoundType = int.MaxValue;
    }
}
