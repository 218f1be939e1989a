// Working replacement of the NGUI members that this project calls, written for this project; not
// NGUI. Widgets hold their values, the event listener turns input messages into callbacks, and the
// tweens really move or fade their object.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public int width = 100;
    public int height = 100;
    public float alpha = 1f;
}

public class UISprite : UIWidget
{
    public float fillAmount = 1f;
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
}

public class UITexture : UIWidget
{
    public Material material;
}

public class UISlider : MonoBehaviour
{
    public float value;
}

public class UIPanel : MonoBehaviour
{
    public int depth;
}

/// <summary>
/// Receives the OnClick, OnPress, OnDrag and OnHover messages and calls back with its object.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    public VoidDelegate onClick;
    public BoolDelegate onPress;
    public VectorDelegate onDrag;
    public BoolDelegate onHover;

    void OnClick() { if (onClick != null) onClick(gameObject); }
    void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
    void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
    void OnHover(bool isOver) { if (onHover != null) onHover(gameObject, isOver); }

    /// <summary>
    /// The listener on the object, added if there is none.
    /// </summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}

public static class NGUITools
{
    static AudioSource mSource;

    /// <summary>
    /// Plays the clip on the AudioSource of the object "Audio Listener".
    /// </summary>
    public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
    {
        if (clip == null) return null;
        if (mSource == null) mSource = new GameObject("Audio Listener").AddComponent<AudioSource>();
        mSource.clip = clip;
        mSource.volume = volume;
        mSource.pitch = pitch;
        mSource.Play();
        return mSource;
    }

    public static void DestroyImmediate(Object obj)
    {
        Object.DestroyImmediate(obj);
    }
}

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public void Execute()
    {
        mCallback();
    }
}

/// <summary>
/// Moves its factor from 0 to 1 over the duration in unscaled time, then disables itself and
/// calls onFinished.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    public float duration = 1f;
    float mFactor;

    void Update()
    {
        mFactor = duration > 0f ? System.Math.Min(1f, mFactor + Time.unscaledDeltaTime / duration) : 1f;
        OnUpdate(mFactor);
        if (mFactor < 1f) return;
        enabled = false;
        foreach (EventDelegate d in onFinished.ToArray())
        {
            d.Execute();
        }
    }

    protected abstract void OnUpdate(float factor);

    /// <summary>
    /// Reuses the tween already on the object, and plays it from the start.
    /// </summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.enabled = true;
        return comp;
    }
}

/// <summary>
/// Moves its object from one transform's position to the other's.
/// </summary>
public class TweenTransform : UITweener
{
    public Transform from;
    public Transform to;

    protected override void OnUpdate(float factor)
    {
        transform.position = Vector3.Lerp(from.position, to.position, factor);
    }

    public static TweenTransform Begin(GameObject go, float duration, Transform from, Transform to)
    {
        TweenTransform comp = Begin<TweenTransform>(go, duration);
        comp.from = from;
        comp.to = to;
        return comp;
    }
}

/// <summary>
/// Fades the alpha of the widget on its object.
/// </summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor)
    {
        GetComponent<UIWidget>().alpha = from + (to - from) * factor;
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = go.GetComponent<UIWidget>().alpha;
        comp.to = alpha;
        return comp;
    }
}
