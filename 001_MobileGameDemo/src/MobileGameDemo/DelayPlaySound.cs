/*
 * Plays one clip through NGUITools after delay seconds of unscaled time, then disables itself. The
 * timer is reset only in Start, so re-enabling plays the clip again on the next Update.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public class DelayPlaySound : MonoBehaviour 
	{
		[RangeAttribute (0.0f,1.0f)]
		public float volume = 1.0f;
		[RangeAttribute (0.0f,1.0f)]
		public float pitch = 1.0f;

        public AudioClip audioClip;
        public float delay = 0.0f;

        private float mDeltaTime = 0.0f;

        private void Start()
        {
            mDeltaTime = 0.0f;
        }

        public void Update() {
            mDeltaTime += Time.unscaledDeltaTime;

            if(mDeltaTime >= delay)
            {
                NGUITools.PlaySound(audioClip, volume, pitch);
			    enabled = false;
            }
        }
    }
}
