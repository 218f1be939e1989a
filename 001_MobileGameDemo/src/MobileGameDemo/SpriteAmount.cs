/*
 * Animates a UISprite fill toward a pending amount added by AddValue, at most mGrowValue every
 * mGrowTime seconds of unscaled time. It fires mValueFinishHandel when a lap fills. A full step is
 * shown as 0.9999 for one step. While the sprite is partly filled, FuwenTrans is sized and placed
 * to follow the fill level. mValueZero fires every frame while nothing is pending.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class SpriteAmount : MonoBehaviour
    {
        public delegate void FloatHandel(float sliderValue, float totalValue);

        public delegate void VoidHandel();

        public delegate void FinshHnadel();

        public UISprite mUISprite;

        public FloatHandel mValueUpdateHandle;

        public VoidHandel mValueFinishHandel;

        public FinshHnadel mValueZero;

        public float mGrowTime = 0.01f;
        //数值增长速度
        public float mGrowValue = 0.1f;

        //最后是否重置前面为0的情况 true前面有多余值也会重置 false 则保持
        public bool mLastZeroValueInTopNeedReset = true;

        //累计数值
        public float mTotalValue = 0;

        public Transform FuwenTrans;

        //计时
        private float mDetlaTime = 0;

        private bool mDelay = false;

        private float mDelayValue = 0;

        /// <summary>
        /// Set when a step reaches full and cleared once that step is drawn.
        /// </summary>
        private bool isFill = false;

        private void Start()
        {
            mDetlaTime = mGrowTime;

            mDelay = false;
        }

        private void Update()
        {
            if (mTotalValue > 0)
            {
                mDetlaTime += Time.unscaledDeltaTime;

                if (mDetlaTime > mGrowTime)
                {
                    float sliderValue = 0;

                    //遮挡需要
                    if (null != mUISprite)
                    {
                        // 0.9999 marks the full step drawn last time, so it is read as 0 and the
                        // next lap starts from empty rather than from the wrapped remainder.
                        sliderValue = mUISprite.fillAmount == 0.9999f ? mUISprite.fillAmount - 0.9999f : mUISprite.fillAmount;
                    }

                    sliderValue += mTotalValue > mGrowValue ? mGrowValue : mTotalValue;

                    if (null != mValueUpdateHandle)
                    {
                        mValueUpdateHandle(sliderValue, mTotalValue);
                    }


                    mTotalValue -= mGrowValue;
                    // Worked: 0.95 plus 0.1 gives 1.05, which sets isFill. It also fires the
                    // finish handler unless this was the last step and
                    // mLastZeroValueInTopNeedReset is false.
                    if (sliderValue >= 0.999f)
                    {
                        
                        isFill = true;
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

                    if (null != mUISprite)
                    {
                        if (isFill)
                        {
                            //智能显示符文
                            mUISprite.fillAmount = 0.9999f;
                            isFill = false;
                        }
                        else
                        {
                            mUISprite.fillAmount = sliderValue;
                            // FuwenTrans is hidden at 0.03 or less and at 0.95 or more, and shown
                            // in between. It must be assigned whenever a sprite is.
                            if (mUISprite.fillAmount >= 0.95f)
                            {
                                if (FuwenTrans.transform.gameObject.activeSelf)
                                {
                                    FuwenTrans.transform.gameObject.SetActive(false);
                                }
                            }
                            else if (mUISprite.fillAmount <= 0.03f)
                            {
                                if (FuwenTrans.transform.gameObject.activeSelf)
                                {
                                    FuwenTrans.transform.gameObject.SetActive(false);
                                }
                            }
                            else
                            {
                                if (!FuwenTrans.transform.gameObject.activeSelf)
                                {
                                    FuwenTrans.transform.gameObject.SetActive(true);
                                }
                            }
                            // error is the distance of the fill from half: 0 at 0.5 and 0.5 at
                            // either end. A fill of 0.8 or 0.2 gives 0.3.
                            float error = (mUISprite.fillAmount > 0.5) ? 0.5f - (1 - mUISprite.fillAmount) : 0.5f - mUISprite.fillAmount;
                            // x is twice the half-chord of a radius-165 circle at height 330 *
                            // error. A fill of 0.8 gives sqrt(27225 - 9801) * 2 = 264, and y is
                            // 270 - 137.2 = 132.8.
                            FuwenTrans.transform.localScale = new Vector3(
                                (float)System.Math.Sqrt((float)System.Math.Pow(165, 2) - (float)System.Math.Pow(330 * error, 2)) * 2,
                                270 - 457.4468f * error,
                                0);
                            // At 0.3 and above the object sits at 170 times the fill. Below that
                            // it drops further: a fill of 0.2 gives 34 - 4 = 30, and 0.1 gives 17
                            // - 6 = 11.
                            if (mUISprite.fillAmount >= 0.3f)
                            {
                                FuwenTrans.transform.localPosition = new Vector3(0, 170 * mUISprite.fillAmount, 0);
                            }
                            else
                            {
                                FuwenTrans.transform.localPosition = new Vector3(0, 170 * mUISprite.fillAmount - (4 - (-20 * (0.2f - mUISprite.fillAmount))), 0);
                            }
                        }
                    }
                    if (mTotalValue <= 0.001f)
                    {
                        mTotalValue = 0;
                    }

                    mDetlaTime = 0;

                }
            }
            else
            {
                if (null != mValueZero)
                {
                    mValueZero();
                }
            }
        }

        public void AddValue(float value)
        {
            mTotalValue += value;
        }

        /// <summary>
        /// Drops pending growth and leaves the fill and FuwenTrans as they are.
        /// </summary>
        public void Reset()
        {
            mTotalValue = 0;
            mDetlaTime = 0;
        }
    }
}
