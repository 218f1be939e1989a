/*
 * Animates a UISlider value toward a pending amount added by AddValue, or a UISprite fill amount
 * when no slider is set. It moves at most mGrowValue every mGrowTime seconds of unscaled time. A
 * bar that fills wraps back past 1 to the remainder and fires mValueFinishHandel, so an amount
 * above 1 counts as several full laps. mValueUpdateHandle gets each new value before the wrap, and
 * mFinsh fires every frame while nothing is pending.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class AutoGrowSlider : MonoBehaviour
    {
        public delegate void FloatHandel(float sliderValue, float totalValue);

        public delegate void VoidHandel();

        public delegate void PlayFinsh();

        public UISlider mUISlider;

        public UISprite mUISprite;

        public FloatHandel mValueUpdateHandle;

        public VoidHandel mValueFinishHandel;

        public PlayFinsh mFinsh;

        public float mGrowTime = 0.01f;

        public float mGrowValue = 0.1f;

        //最后是否重置前面为0的情况 true前面有多余值也会重置 false 则保持
        public bool mLastZeroValueInTopNeedReset = true;

        public float mTotalValue = 0;

        private float mDetlaTime = 0;

        private bool mDelay = false;

        private float mDelayValue = 0;

        private void Start()
        {
            // Starting the timer at mGrowTime lets the first step run on the first Update that has
            // a pending value.
            mDetlaTime = mGrowTime;

            mDelay = false;
        }

        private void Update()
        {
            if(mTotalValue > 0)
            {
                mDetlaTime += Time.unscaledDeltaTime;

                if (mDetlaTime > mGrowTime)
                {
                    float sliderValue = 0;
                    if (null != mUISlider)
                    {
                        sliderValue = mUISlider.value;
                    }
                    else if (null != mUISprite)
                    {
                        sliderValue = mUISprite.fillAmount;
                    }

                    // The step is the smaller of mGrowValue and what remains: a value of 0.5 with
                    // 0.25 pending and a step of 0.1 gives 0.6.
                    sliderValue += mTotalValue > mGrowValue ? mGrowValue : mTotalValue;

                    if (null != mValueUpdateHandle)
                    {
                        mValueUpdateHandle(sliderValue, mTotalValue);
                    }


                    // The full step is subtracted even when less remained, so the total can dip
                    // below 0 on the last step. The clamp below then sets anything at or under
                    // 0.001 to 0.
                    mTotalValue -= mGrowValue;
                    // Worked: 0.95 plus 0.1 gives 1.05, which wraps to 0.05 and fires the finish
                    // handler. If that was the last step and mLastZeroValueInTopNeedReset is
                    // false, 1.05 is written as it is.
                    if (sliderValue >= 0.999f)
                    {
                        bool needReSetZeroData = true;
                        if (mTotalValue <= 0.001f && false == mLastZeroValueInTopNeedReset)
                        {
                            needReSetZeroData = false;
                        }

                        if (needReSetZeroData)
                        {
                            sliderValue -= 1;
                            if (mValueFinishHandel != null)
                            {
                                mValueFinishHandel();
                            }
                        }
                    }


                    if (null != mUISlider)
                    {
                        mUISlider.value = sliderValue;
                    }
                    else if (null != mUISprite)
                    {
                        mUISprite.fillAmount = sliderValue;
                    }
                    if (mTotalValue <= 0.001f)
                    {
                        mTotalValue = 0;
                    }

                    // Restarting at 0 means each later step waits a full mGrowTime.
                    mDetlaTime = 0;
                    
                }
            }
            else
            {
                // Nothing sets mDelay to true, so this branch is never entered.
                if(mDelay)
                {
                    if (null != mUISlider)
                    {
                        mUISlider.value = mDelayValue;
                        if (mValueUpdateHandle != null)
                        {
                            mValueUpdateHandle(mUISlider.value, mTotalValue);
                        }
                    }
                    else if (null != mUISprite)
                    {
                        mUISprite.fillAmount = mDelayValue;
                        if (mValueUpdateHandle != null)
                        {
                            mValueUpdateHandle(mUISprite.fillAmount, mTotalValue);
                        }
                    }
                    mDelayValue = 0;
                    mDelay = false;
                }

                // Runs on every idle frame, not once.
                if (null != mFinsh)
                {
                    mFinsh();
                }
            }
        }

        /// <summary>
        /// Amounts add up. A negative value can cancel pending growth but never lowers the bar,
        /// because Update only steps while the total is positive.
        /// </summary>
        public void AddValue(float value)
        {
            mTotalValue += value;
        }

        /// <summary>
        /// Drops pending growth and leaves the shown value as it is. The timer restarts at 0 rather
        /// than mGrowTime, so the next step waits a full interval.
        /// </summary>
        public void Reset()
        {
            mTotalValue = 0;
            mDetlaTime = 0;
        }

        public bool isOver()
        {
            return mTotalValue <= 0;
        }
    }
}
