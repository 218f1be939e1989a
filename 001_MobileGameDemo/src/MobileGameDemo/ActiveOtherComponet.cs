/*
 * Enables or disables each listed Behaviour once its own delay has passed, counting unscaled time
 * from Start or the last Reset through this namespace's Time class.
 */
using UnityEngine;

namespace MobileGameDemo
{
	public class ActiveOtherComponet : MonoBehaviour
	{
		//需要被隐藏显示的组件
		public Behaviour[] NeedActiveBehaviours;
		public bool[] mActived;
        public float[] DelayTime;

        private float mDeltaTime = 0.0f;

        private void Start()
        {
            mDeltaTime = 0.0f;
        }

        public void Update() {
            mDeltaTime += Time.unscaledDeltaTime;

            int count = NeedActiveBehaviours.Length;
            // The three arrays are parallel, and if their lengths differ nothing is applied.
            if (count == mActived.Length && count == DelayTime.Length)
            {

                for (int i = 0; i < count; i++)
                {
                    // Once due, the enabled state is written again every frame, so it wins over
                    // any other change to that Behaviour.
                    if (DelayTime[i] < mDeltaTime && null != NeedActiveBehaviours[i])
                    {
                        NeedActiveBehaviours[i].enabled = mActived[i];
                    }
                }
            }
        }

        public void Reset()
        {
            mDeltaTime = 0.0f;   
        }
    }
}
