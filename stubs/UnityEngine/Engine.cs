// Stand-in for the Unity engine, not Unity: the scene, the messages to components, the
// coroutines and the host's frame step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The host's part of the stand-in: it names the resources folder and steps the frames.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// The folder that Resources.Load reads.
        /// </summary>
        public static string ResourcesFolder;

        internal static List<GameObject> sRoots = new List<GameObject>();
        static List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        static List<Coroutine> sCoroutines = new List<Coroutine>();
        static List<Object> sDestroyQueue = new List<Object>();
        static int sFrame;

        /// <summary>
        /// One frame: Start, then Update, then the coroutines, then the frame's end, where
        /// WaitForEndOfFrame resumes and Destroy acts.
        /// </summary>
        public static void Step(float deltaTime)
        {
            sFrame++;
            Time.Advance(deltaTime);
            foreach (MonoBehaviour mb in sBehaviours.ToArray())
            {
                if (mb.mLive && !mb.mStarted)
                {
                    mb.mStarted = true;
                    Call(mb, "Start", null);
                }
            }
            foreach (MonoBehaviour mb in sBehaviours.ToArray())
            {
                if (mb.mLive && mb.mStarted)
                {
                    Call(mb, "Update", null);
                }
            }
            RunCoroutines(false);
            RunCoroutines(true);
            Object[] queue = sDestroyQueue.ToArray();
            sDestroyQueue.Clear();
            foreach (Object obj in queue)
            {
                DestroyNow(obj);
            }
        }

        /// <summary>
        /// Destroys every object in the scene at once, for a host that starts over.
        /// </summary>
        public static void Clear()
        {
            foreach (GameObject go in sRoots.ToArray())
            {
                DestroyNow(go);
            }
            sCoroutines.Clear();
            sDestroyQueue.Clear();
        }

        internal static IEnumerable<GameObject> ActiveObjects()
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject root in sRoots)
            {
                Collect(root, found);
            }
            return found;
        }

        static void Collect(GameObject go, List<GameObject> found)
        {
            if (!go.mActiveSelf) return;
            found.Add(go);
            foreach (Transform child in go.mTransform.mChildren)
            {
                Collect(child.mGameObject, found);
            }
        }

        #region messages

        internal static MethodInfo Method(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name) return m;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the named method with the value, if it takes one. An exception is logged, as
        /// Unity does, and the frame goes on.
        /// </summary>
        internal static bool Call(Component target, string name, object value)
        {
            MethodInfo m = Method(target.GetType(), name);
            if (m == null) return false;
            try
            {
                m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        /// <summary>
        /// Brings each MonoBehaviour under the object in line with its active state: Awake once it
        /// is first active, then OnEnable or OnDisable as it goes live or not.
        /// </summary>
        internal static void Refresh(GameObject go)
        {
            foreach (Component c in go.mComponents.ToArray())
            {
                Refresh(c);
            }
            foreach (Transform child in go.mTransform.mChildren.ToArray())
            {
                Refresh(child.mGameObject);
            }
        }

        internal static void Refresh(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (ReferenceEquals(mb, null) || mb.mDestroyed) return;
            if (!mb.mAwoken)
            {
                if (!mb.mGameObject.activeInHierarchy) return;
                mb.mAwoken = true;
                sBehaviours.Add(mb);
                Call(mb, "Awake", null);
            }
            bool active = mb.mGameObject.activeInHierarchy;
            bool live = active && mb.enabled && !mb.mDestroyed;
            if (live == mb.mLive) return;
            mb.mLive = live;
            if (!active)
            {
                StopCoroutines(mb, null);
            }
            Call(mb, live ? "OnEnable" : "OnDisable", null);
        }

        #endregion

        #region objects

        internal static GameObject Clone(GameObject original)
        {
            GameObject clone = CloneTree(original);
            clone.name = original.name + "(Clone)";
            clone.mInScene = true;
            clone.mTransform.localPosition = original.mTransform.position;
            sRoots.Add(clone);
            Refresh(clone);
            return clone;
        }

        /// <summary>
        /// Copies each component's public fields, and the stand-in's own state, as Unity copies
        /// serialized fields. Delegates are not copied.
        /// </summary>
        static GameObject CloneTree(GameObject source)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.mActiveSelf = source.mActiveSelf;
            copy.mTransform.localPosition = source.mTransform.localPosition;
            copy.mTransform.localScale = source.mTransform.localScale;
            foreach (Component c in source.mComponents)
            {
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((f.IsPublic || t.Assembly == typeof(Engine).Assembly) && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        {
                            f.SetValue(cc, f.GetValue(c));
                        }
                    }
                }
                cc.mGameObject = copy;
                copy.mComponents.Add(cc);
            }
            foreach (Transform child in source.mTransform.mChildren)
            {
                GameObject childCopy = CloneTree(child.mGameObject);
                childCopy.mTransform.mParent = copy.mTransform;
                copy.mTransform.mChildren.Add(childCopy.mTransform);
            }
            return copy;
        }

        internal static void DestroyLater(Object obj)
        {
            sDestroyQueue.Add(obj);
        }

        /// <summary>
        /// OnDisable on each live behaviour, then OnDestroy on each that has woken, and only then
        /// are the object, its children and its components gone.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.mDestroyed) return;
            List<Object> doomed = new List<Object>();
            GameObject go = obj as GameObject;
            if (!ReferenceEquals(go, null))
            {
                Subtree(go, doomed);
            }
            else
            {
                doomed.Add(obj);
            }
            foreach (Object o in doomed)
            {
                MonoBehaviour mb = o as MonoBehaviour;
                if (!ReferenceEquals(mb, null) && mb.mLive)
                {
                    mb.mLive = false;
                    Call(mb, "OnDisable", null);
                }
            }
            foreach (Object o in doomed)
            {
                MonoBehaviour mb = o as MonoBehaviour;
                if (ReferenceEquals(mb, null)) continue;
                StopCoroutines(mb, null);
                if (mb.mAwoken)
                {
                    Call(mb, "OnDestroy", null);
                }
                sBehaviours.Remove(mb);
            }
            foreach (Object o in doomed)
            {
                o.mDestroyed = true;
            }
            if (!ReferenceEquals(go, null))
            {
                Detach(go);
            }
            else if (obj is Component)
            {
                ((Component)obj).mGameObject.mComponents.Remove((Component)obj);
            }
        }

        static void Subtree(GameObject go, List<Object> found)
        {
            found.Add(go);
            found.Add(go.mTransform);
            found.AddRange(go.mComponents.ToArray());
            foreach (Transform child in go.mTransform.mChildren.ToArray())
            {
                Subtree(child.mGameObject, found);
            }
        }

        internal static void Detach(GameObject go)
        {
            Transform parent = go.mTransform.mParent;
            if (ReferenceEquals(parent, null))
            {
                sRoots.Remove(go);
            }
            else
            {
                parent.mChildren.Remove(go.mTransform);
            }
        }

        #endregion

        #region coroutines

        /// <summary>
        /// Runs the routine to its first yield.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            Coroutine co = new Coroutine();
            co.mOwner = owner;
            co.mRoutine = routine;
            co.mName = name;
            sCoroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine co in sCoroutines.ToArray())
            {
                if (co.mOwner == owner && (name == null || co.mName == name))
                {
                    co.mDone = true;
                    sCoroutines.Remove(co);
                }
            }
        }

        static void Resume(Coroutine co)
        {
            bool more;
            try
            {
                more = co.mRoutine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (co.mDone) return;
            if (more)
            {
                co.mWait = co.mRoutine.Current;
                co.mWaitFrame = sFrame;
                return;
            }
            co.mDone = true;
            sCoroutines.Remove(co);
            // A coroutine that waits on this one goes on at once.
            foreach (Coroutine waiting in sCoroutines.ToArray())
            {
                if (waiting.mWait == co && !waiting.mDone)
                {
                    Resume(waiting);
                }
            }
        }

        /// <summary>
        /// null and other values wait a frame, a WWW until it is done, and a Coroutine until it
        /// ends. WaitForEndOfFrame goes on in the frame's end.
        /// </summary>
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in sCoroutines.ToArray())
            {
                if (co.mDone || (co.mWait is WaitForEndOfFrame) != endOfFrame) continue;
                WWW www = co.mWait as WWW;
                bool ready;
                if (endOfFrame) ready = true;
                else if (www != null) ready = www.isDone;
                else if (co.mWait is Coroutine) ready = false;
                else ready = co.mWaitFrame < sFrame;
                if (ready)
                {
                    Resume(co);
                }
            }
        }

        #endregion
    }
}
