/*
 * Makes a clicked item fly to a target. Static hooks are shared by every instance: they decide
 * whether the effect runs and supply the clone's parent, the target, the duration and a fade flag.
 * OnClick clones this object, tweens the clone from this item to the target and reports the start.
 * When the tween ends, TweenTransformFinish destroys the clone and reports the release.
 */
using UnityEngine;

public class MyOnClickDropItem : MonoBehaviour
{
	public delegate bool OneBoolDelegate(GameObject parent);
	public delegate void FiveRefDelegate(GameObject parent, ref GameObject plane,
		ref GameObject obj, ref float duration, ref bool tweenAlpha, ref string userdata);
	public delegate void OneDelegate(GameObject parent);
	public delegate void TwoDelegate(GameObject parent, GameObject targetParent);
	public delegate void OneRefDelegate(ref GameObject obj);

	/**
	 * 是否有特效
	 */
	public static OneBoolDelegate OnEnableClickDropHandle;
	/**
	 * 获取drop相关数据 参数一是按钮所属的窗口名字 参数二返回克隆出来要飞的的图标
	 * 参数三返回要飞向的目标 参数四返回飞行持续时间 参数五 返回是否显示tweenalpha
	 */
	public static FiveRefDelegate OnDropInfoHandle;
	/**
	 * 克隆完对象回调
	 */
	public static OneRefDelegate OnCloneHandle;
	/**
	 * 参数 one 按钮所属的窗口名字 参数 two 点击的目标窗口
	 * 开始拖向
	 */
	public static TwoDelegate OnClickDropStartHandle;
	/**
	 * 释放时
	 */
	public static TwoDelegate OnClickDropReleaseHandle;

	protected Transform mTrans;
	protected Collider mCollider;
	/// <summary>
	/// Filled through the ref argument of OnDropInfoHandle in OnClick, then read again in
	/// TweenTransformFinish to find the target's parent for the release hook.
	/// </summary>
	private GameObject mDropTarget;
	/// <summary>
	/// Holds the clone only between OnClick and TweenTransformFinish, which destroys it and clears
	/// this field.
	/// </summary>
	private GameObject mCloneObject;

	void Start()
	{
		mTrans = transform;
		mCollider = GetComponent<Collider>();
	}

	void OnClick()
	{
		// If no hook is set, or the hook returns false for this item's parent, the click does
		// nothing.
		if(OnEnableClickDropHandle == null
			|| (OnEnableClickDropHandle != null && OnEnableClickDropHandle(mTrans.parent.gameObject) == false) )
		{
			return;
		}

		if ( OnDropInfoHandle == null )
			return ;

		GameObject obj = null;
		float duration = 0;
		bool tweenAlpha = false;
		string userdata = "";

		OnDropInfoHandle(mTrans.parent.gameObject, ref obj, ref mDropTarget, ref duration, ref tweenAlpha, ref userdata);

		// A zero duration passes this check. Only a missing parent, a missing target or a negative
		// duration is logged, and each aborts before any clone is made.
		if( null == obj || null == mDropTarget || duration < 0 )
		{
			Debug.LogException(new System.Exception( "错误的drop数据 : " + (null == obj).ToString() +"_"+ (null == mDropTarget).ToString() +
				"_"+ (duration < 0).ToString() + "_UserData : " + userdata ) );
			return;
		}
		//克隆对象来飞
		mCloneObject = Instantiate(gameObject) as GameObject;
		mCloneObject.transform.parent = obj.transform;
		if(OnCloneHandle != null)
			OnCloneHandle(ref mCloneObject);
		// With its collider disabled, this item gets no further clicks until TweenTransformFinish
		// enables it again.
		if(mCollider != null)
			mCollider.enabled = false;

		if(OnClickDropStartHandle != null)
		{
			GameObject targetParent = null;
			if(null != mDropTarget && null != mDropTarget.transform.parent)
				targetParent = mDropTarget.transform.parent.gameObject;
			OnClickDropStartHandle(mTrans.parent.gameObject, targetParent);
		}


		mCloneObject.AddComponent<TweenTransform>().onFinished.Add(new EventDelegate(TweenTransformFinish));
		TweenTransform.Begin(mCloneObject, duration, transform, mDropTarget.transform);

		if(tweenAlpha)
		{
			mCloneObject.AddComponent<TweenAlpha>();
			// Fades to zero in half the flight time, while the move goes on. For example, a
			// 1-second flight leaves the clone invisible after 0.5 seconds.
			TweenAlpha.Begin(mCloneObject, duration / 2, 0);
		}
	}

	void TweenTransformFinish()
	{
		//激活真实对象
		if(mCollider != null)
			mCollider.enabled = true;
		//删除克隆物体
		NGUITools.DestroyImmediate(mCloneObject);
		mCloneObject = null;

		if(OnClickDropReleaseHandle != null)
		{
			GameObject targetParent = null;
			if(null != mDropTarget && null != mDropTarget.transform.parent)
				targetParent = mDropTarget.transform.parent.gameObject;
			OnClickDropReleaseHandle(mTrans.parent.gameObject, targetParent);
		}
	}
}
