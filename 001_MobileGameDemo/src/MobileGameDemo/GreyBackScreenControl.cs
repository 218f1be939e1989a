/*
 * Keeps one background widget showing among stacked screens. Each instance registers its widget in
 * Awake. Enabling a screen hides every registered widget, shows its own and pushes it onto a
 * shared stack. Disabling it removes that widget and shows the one now on top again. Screens that
 * use blur also push themselves, so the static GrayEffect flag follows the newest of them. The
 * static enable and disable handlers receive each screen's audio flags.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MobileGameDemo
{
    public class GreyBackScreenControl : MonoBehaviour
    {
        public delegate void VoidDelegate(bool openAudio, bool closeAudio);
        public static VoidDelegate mOnEnableHandle = null;
        public static VoidDelegate mOnDisableHandle = null;
        public bool mUseBackBlurEffect = false;
        public bool mGrayEffect = false;
        public UIWidget mSpecifiedBackSprite;
        public BoxCollider mFullScreenKillEvent;
        public bool mOpenAudio = false;
        public bool mCloseAudio = false;
        /// <summary>
        /// Every registered widget, including those of screens now disabled; entries leave only in
        /// OnDestroy.
        /// </summary>
        private static List<UIWidget> mAllBackSprite = new List<UIWidget>();
        /// <summary>
        /// Widgets of enabled screens in the order they were enabled; the last entry is the one
        /// shown.
        /// </summary>
        private static List<UIWidget> mAllNeedActive = new List<UIWidget>();
        /// <summary>
        /// Enabled blur screens in enable order; the last one sets GrayEffect.
        /// </summary>
        private static List<GreyBackScreenControl> mAllNeedActiveUsedBackBlur = new List<GreyBackScreenControl>();

        public static int AllNeedActiveCount()
        {
            return mAllNeedActive.Count;
        }
        public static int AllNeedActiveUsedBackBlurCount()
        {
            return mAllNeedActiveUsedBackBlur.Count;
        }

        public static bool GrayEffect = false;

        private static void DisableAll()
        {
            for (int i = 0; i < mAllBackSprite.Count; i++)
            {
                mAllBackSprite[i].enabled = false;
            }
        }

        void Awake()
        {
            if (null != mSpecifiedBackSprite)
            {
                mAllBackSprite.Add(mSpecifiedBackSprite);
            }
        }

        void OnEnable()
        {
            if (null != mSpecifiedBackSprite)
            {
                DisableAll();

                mSpecifiedBackSprite.enabled = true;
                // Appended at the end, so this screen is now on top.
                mAllNeedActive.Add(mSpecifiedBackSprite);

                if (mUseBackBlurEffect)
                {
                    GreyBackScreenControl.GrayEffect = mGrayEffect;
                    mAllNeedActiveUsedBackBlur.Add(this);
                }
            }

            // Fires even when no widget is set.
            if (mOnEnableHandle != null)
            {
                mOnEnableHandle(mOpenAudio, mCloseAudio);
            }
        }

        void OnDestroy()
        {
            if (null != mSpecifiedBackSprite)
            {
                mAllBackSprite.Remove(mSpecifiedBackSprite);

            }
        }

        void OnDisable()
        {
            if (null != mSpecifiedBackSprite)
            {
                mSpecifiedBackSprite.enabled = false;
                mAllNeedActive.Remove(mSpecifiedBackSprite);
                mAllNeedActiveUsedBackBlur.Remove(this);

                // The newest blur screen still open decides the gray flag again.
                GreyBackScreenControl.GrayEffect = mAllNeedActiveUsedBackBlur.Count > 0 && mAllNeedActiveUsedBackBlur[mAllNeedActiveUsedBackBlur.Count - 1].mGrayEffect;
                // Worked: enabling A and then B shows B's widget, and disabling B shows A's again.
                // Disabling A first leaves B shown, because B stays last.
                if (mAllNeedActive.Count > 0)
                {
                    mAllNeedActive[mAllNeedActive.Count - 1].enabled = true;
                }
            }

            if (mOnDisableHandle != null)
            {
                mOnDisableHandle(mOpenAudio, mCloseAudio);
            }
        }
    }
}
