/*
 * Calls mHandle once after lifeTime seconds of unscaled time, then clears it. Time counts only
 * while a handle is set and is never reset, so a handle set later fires on the next Update.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class LifeTimeCount : MonoBehaviour
    {
        public float lifeTime = 2.0f;
        public delegate void VoidDelegate();
        public VoidDelegate mHandle;
        private float mTimeDelat = 0;

        private void Update()
        {
            if (mHandle != null)
            {
                mTimeDelat += Time.unscaledDeltaTime;
                if(mTimeDelat > lifeTime)
                {
                    mHandle();
                    mHandle = null;
                }
            }
        }
    }
}
