// Stand-in for the Unity engine, not Unity: a plain scene of GameObjects with only the members
// that this project calls. Engine.cs holds the scene and the host's frame step.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool mDestroyed;

        public string name { get; set; }

        public static Object Instantiate(Object original)
        {
            return Engine.Clone((GameObject)original);
        }

        /// <summary>
        /// Acts at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.DestroyLater(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        /// <summary>
        /// The stand-in never loads another scene, so every object already lives on.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>
        /// Components of type T on active objects, in scene order.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.ActiveObjects())
            {
                foreach (Component c in go.mComponents)
                {
                    if (c is T)
                    {
                        found.Add((T)(Object)c);
                    }
                }
            }
            return found.ToArray();
        }

        /// <summary>
        /// As in Unity, a destroyed object equals null, and two live objects are equal only when
        /// they are the same.
        /// </summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null);
            bool yNull = ReferenceEquals(y, null);
            if (xNull && yNull) return true;
            if (yNull) return x.mDestroyed;
            if (xNull) return y.mDestroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return (other == null || other is Object) && this == (other as Object);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public sealed class GameObject : Object
    {
        internal Transform mTransform;
        internal List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true;
        /// <summary>
        /// False for a root loaded from Resources, which stays outside the scene.
        /// </summary>
        internal bool mInScene;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            mTransform = new Transform(this);
            mInScene = inScene;
            if (inScene)
            {
                Engine.sRoots.Add(this);
            }
        }

        public Transform transform { get { return mTransform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return mActiveSelf; } }

        internal bool activeInHierarchy
        {
            get
            {
                if (!mActiveSelf || mDestroyed) return false;
                Transform parent = mTransform.mParent;
                return ReferenceEquals(parent, null) ? mInScene : parent.mGameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value) return;
            mActiveSelf = value;
            Engine.Refresh(this);
        }

        /// <summary>
        /// The first component that is a T, subclasses included.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (Component c in mComponents)
            {
                if (c is T) return (T)(object)c;
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.mGameObject = this;
            mComponents.Add(c);
            Engine.Refresh(c);
            return c;
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null);
        }

        /// <summary>
        /// Calls the named method, private ones included, on each component.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in mComponents.ToArray())
            {
                received |= Engine.Call(c, methodName, value);
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// A plain name finds any active object. A path follows active children from an object
        /// named like its first part, or from a root when it starts with '/'.
        /// </summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject go in Engine.ActiveObjects())
            {
                if (go.name != parts[0]) continue;
                if (name.StartsWith("/") && !ReferenceEquals(go.mTransform.mParent, null)) continue;
                Transform found = go.mTransform;
                for (int i = 1; i < parts.Length && !ReferenceEquals(found, null); i++)
                {
                    found = found.Child(parts[i], true);
                }
                if (!ReferenceEquals(found, null)) return found.mGameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject { get { return mGameObject; } }

        public Transform transform { get { return mGameObject.mTransform; } }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }
    }

    /// <summary>
    /// Positions are translations only: the stand-in has no rotation, and scale does not reach
    /// the children's world position.
    /// </summary>
    public class Transform : Component
    {
        internal Transform mParent;
        internal List<Transform> mChildren = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        internal Transform(GameObject owner)
        {
            mGameObject = owner;
        }

        public Vector3 position
        {
            get { return ReferenceEquals(mParent, null) ? localPosition : mParent.position + localPosition; }
            set { localPosition = ReferenceEquals(mParent, null) ? value : value - mParent.position; }
        }

        /// <summary>
        /// Keeps the world position, as Unity does.
        /// </summary>
        public Transform parent
        {
            get { return mParent; }
            set
            {
                Vector3 world = position;
                Engine.Detach(mGameObject);
                mParent = value;
                if (ReferenceEquals(value, null))
                {
                    mGameObject.mInScene = true;
                    Engine.sRoots.Add(mGameObject);
                }
                else
                {
                    value.mChildren.Add(this);
                }
                position = world;
                Engine.Refresh(mGameObject);
            }
        }

        /// <summary>
        /// Follows a path of child names, inactive children included.
        /// </summary>
        public Transform FindChild(string name)
        {
            Transform found = this;
            foreach (string part in name.Split('/'))
            {
                found = found.Child(part, false);
                if (ReferenceEquals(found, null)) return null;
            }
            return found;
        }

        internal Transform Child(string name, bool activeOnly)
        {
            foreach (Transform child in mChildren)
            {
                if (child.mGameObject.name == name && (!activeOnly || child.mGameObject.mActiveSelf)) return child;
            }
            return null;
        }
    }

    public class Behaviour : Component
    {
        private bool mEnabled = true;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                Engine.Refresh(this);
            }
        }
    }

    /// <summary>
    /// Gets Awake, OnEnable, Start, Update, OnDisable and OnDestroy in Unity's order, from
    /// Engine.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool mAwoken;
        [NonSerialized] internal bool mLive;
        [NonSerialized] internal bool mStarted;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = (IEnumerator)Engine.Method(GetType(), methodName).Invoke(this, new object[] { value });
            return Engine.StartCoroutine(this, routine, methodName);
        }

        /// <summary>
        /// Stops the coroutines that were started under this method name.
        /// </summary>
        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutines(this, methodName);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this, null);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoutine;
        internal string mName;
        internal object mWait;
        internal int mWaitFrame;
        internal bool mDone;
    }

    public sealed class WaitForEndOfFrame
    {
    }
}
