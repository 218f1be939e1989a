/*
 * Sets each listed GameObject active or inactive once its own delay has passed, measured in
 * unscaled time since Start or Reset. Start checks the three parallel arrays once. Any null array,
 * length mismatch or null entry clears the right flag and logs an exception naming the node's
 * path, and from then on Update does nothing. Update checks each due entry again and stops in the
 * same way if one has since become null.
 */
using UnityEngine;
using System;

namespace MobileGameDemo
{
	public class ActiveOtherGameObject : MonoBehaviour
	{
		//需要被隐藏显示的对象
		public GameObject[] NeedActiveObjects;
		public bool[] mActived;
        public float[] DelayTime;

        private float mDeltaTime = 0.0f;

        /// <summary>
        /// Only failed checks clear this flag and nothing sets it back, so Reset does not bring a
        /// stopped component back.
        /// </summary>
        private bool right = true;

        private void Start()
        {
            mDeltaTime = 0.0f;

            if (NeedActiveObjects == null || mActived == null || DelayTime == null)
            {
                right = false;
            }
            else if (NeedActiveObjects.Length != mActived.Length
                || NeedActiveObjects.Length != DelayTime.Length
                || mActived.Length != DelayTime.Length)
            {
                right = false;
            }

            for (int i = 0; right && i < NeedActiveObjects.Length; i++)
            {
                if (null == NeedActiveObjects[i])
                {
                    right = false;
                }
            }
           

            if (!right)
            {
                string text = "";
                getParentInfo(transform, ref text);
                Debug.LogException(new Exception("1 ActiveOtherGameObject 参数错误,节点信息是: " + text));
            }
        }

        /// <summary>
        /// Recurses to the root first, so the text reads from root to this node, e.g.
        /// "Root|-|Panel|-|Item|-|".
        /// </summary>
        private void getParentInfo(Transform tra, ref string text)
        {
            if(null != tra.parent)
            {
                getParentInfo(tra.parent, ref text);
            }
            text += tra.gameObject.name + "|-|";
        }

        public void Update() {
            if(!right)
            {
                return;
            }
            mDeltaTime += Time.unscaledDeltaTime;

            for (int i = 0; i < NeedActiveObjects.Length; i++)
            {
                if (DelayTime[i] < mDeltaTime)
                {
                    // Unity's overloaded == also matches objects that have been destroyed.
                    if (null == NeedActiveObjects[i])
                    {

                        string text = "";
                        getParentInfo(transform, ref text);
                       Debug.LogException(new Exception("2 ActiveOtherGameObject 参数错误,节点信息是: " + text));

                        right = false;
                        return;
                    }
                    NeedActiveObjects[i].SetActive (mActived[i]);
				}
			}
		}

        public void Reset()
        {
            mDeltaTime = 0.0f;
        }
    }
}
