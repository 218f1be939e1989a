// Stand-in for the Unity engine, not Unity: the Java bridge calls the C# stand-in whose full name
// is the Java class's name, and wraps the objects it returns.
using System;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs Java-style calls against C# types by reflection: AndroidJavaClass finds the type by its
    /// full name, Invoke and GetStatic reach its public members, and Wrap wraps object results.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        internal Type mType;
        internal object mObject;

        internal AndroidJavaObject(Type type, object obj)
        {
            mType = type;
            mObject = obj;
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Invoke<ReturnType>(mObject, methodName, args);
        }

        /// <summary>
        /// A null args stands for one null argument, as in Unity.
        /// </summary>
        internal ReturnType Invoke<ReturnType>(object target, string methodName, object[] args)
        {
            MethodInfo method = mType.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            if (method == null) throw new MissingMethodException(mType.FullName, methodName);
            return Wrap<ReturnType>(method.Invoke(target, args ?? new object[] { null }));
        }

        internal static ReturnType Wrap<ReturnType>(object value)
        {
            if (typeof(ReturnType) == typeof(AndroidJavaObject) && value != null)
            {
                return (ReturnType)(object)new AndroidJavaObject(value.GetType(), value);
            }
            return (ReturnType)value;
        }

        /// <summary>
        /// Empty here, while Unity's Dispose releases the Java object's reference.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Resources.FindType(className), null)
        {
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke<object>(null, methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return Invoke<ReturnType>(null, methodName, args);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            FieldInfo field = mType.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            if (field == null) throw new MissingFieldException(mType.FullName, fieldName);
            return Wrap<FieldType>(field.GetValue(null));
        }
    }
}
