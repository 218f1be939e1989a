/*
 * Mirrors UnityEngine.Time, and any script in this namespace that writes Time gets this class,
 * since namespace members are found before imported types. Each getter returns the value from
 * GetTimeHandle when its bit is set in ControlTimeType, and Unity's own value otherwise. This lets
 * a caller substitute chosen values for any subset of properties. Setters always write through to
 * Unity.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public static class Time {

        /// <summary>
        /// Receives which value is wanted, so one handler can serve every overridden property.
        /// </summary>
        public delegate float GetTime(Type type);

        /// <summary>
        /// Bit mask of Type flags. For example, 4096 | 2 overrides unscaledDeltaTime and deltaTime.
        /// GetTimeHandle must be set before any bit is, or invoking the null delegate throws.
        /// </summary>
        public static uint ControlTimeType;
        public static GetTime GetTimeHandle; 

        public static bool ControlTime(Type type)
        {
            // With ControlTimeType at 0, every property falls through to Unity.
            return (ControlTimeType & (uint)type) != 0;
        }

        public static int captureFramerate
        {
            // Integer properties truncate the handler's float, so 29.9 returns 29. Setters ignore
            // the override, so a read may not return what was just written.
            get { if (ControlTime(Type.captureFramerate)) { return (int)GetTimeHandle(Type.captureFramerate); } else { return UnityEngine.Time.captureFramerate; } }
            set { UnityEngine.Time.captureFramerate = value; }
        }

        public static float deltaTime { get { if (ControlTime(Type.deltaTime)) { return GetTimeHandle(Type.deltaTime); } else { return UnityEngine.Time.deltaTime; } } }

        public static float fixedDeltaTime { 
            get { if (ControlTime(Type.fixedDeltaTime)) { return GetTimeHandle(Type.fixedDeltaTime); } else { return UnityEngine.Time.fixedDeltaTime; } }  
            set { UnityEngine.Time.fixedDeltaTime = value; }  
        }

        public static float fixedTime { get { if (ControlTime(Type.fixedTime)) { return GetTimeHandle(Type.fixedTime); } else { return UnityEngine.Time.fixedTime; } } }

        public static int frameCount { get { if (ControlTime(Type.frameCount)) { return (int)GetTimeHandle(Type.frameCount); } else { return UnityEngine.Time.frameCount; } } }

        public static float maximumDeltaTime
        {
            get { if (ControlTime(Type.maximumDeltaTime)) { return GetTimeHandle(Type.maximumDeltaTime); } else { return UnityEngine.Time.maximumDeltaTime; } }
            set { UnityEngine.Time.maximumDeltaTime = value; }  
        }
            
        public static float realtimeSinceStartup { get { if (ControlTime(Type.realtimeSinceStartup)) { return GetTimeHandle(Type.realtimeSinceStartup); } else { return UnityEngine.Time.realtimeSinceStartup; } } }

        public static int renderedFrameCount { get { if (ControlTime(Type.renderedFrameCount)) { return (int)GetTimeHandle(Type.renderedFrameCount); } else { return UnityEngine.Time.renderedFrameCount; } } }

        public static float smoothDeltaTime { get { if (ControlTime(Type.smoothDeltaTime)) { return GetTimeHandle(Type.smoothDeltaTime); } else { return UnityEngine.Time.smoothDeltaTime; } } }

        public static float time { get { if (ControlTime(Type.time)) { return GetTimeHandle(Type.time); } else { return UnityEngine.Time.time; } } }

        public static float timeScale { 
            get { if (ControlTime(Type.timeScale)) { return GetTimeHandle(Type.timeScale); } else { return UnityEngine.Time.timeScale; } }  
            set { UnityEngine.Time.timeScale = value; }  
        }

        public static float timeSinceLevelLoad { get { if (ControlTime(Type.timeSinceLevelLoad)) { return GetTimeHandle(Type.timeSinceLevelLoad); } else { return UnityEngine.Time.timeSinceLevelLoad; } } }

        /// <summary>
        /// The delay, lifetime and grow timers in this namespace add up this value, so overriding
        /// it speeds them up, slows them or freezes them.
        /// </summary>
        public static float unscaledDeltaTime { get { if (ControlTime(Type.unscaledDeltaTime)) { return GetTimeHandle(Type.unscaledDeltaTime); } else { return UnityEngine.Time.unscaledDeltaTime; } } }

        public static float unscaledTime { get { if (ControlTime(Type.unscaledTime)) { return GetTimeHandle(Type.unscaledTime); } else { return UnityEngine.Time.unscaledTime; } } }

        /// <summary>
        /// Each member is a separate bit, so flags can be combined in ControlTimeType; the 14 flags
        /// use bits 0 to 13.
        /// </summary>
        public enum Type
        {
            captureFramerate = 1 << 0,
            deltaTime = 1 << 1,
            fixedDeltaTime = 1 << 2,
            fixedTime = 1 << 3,
            frameCount = 1 << 4,
            maximumDeltaTime = 1 << 5,
            realtimeSinceStartup = 1 << 6,
            renderedFrameCount = 1 << 7,
            smoothDeltaTime = 1 << 8,
            time = 1 << 9,
            timeScale = 1 << 10,
            timeSinceLevelLoad = 1 << 11,
            unscaledDeltaTime = 1 << 12,
            unscaledTime = 1 << 13,
        }
    }
}
