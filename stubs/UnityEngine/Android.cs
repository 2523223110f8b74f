// Stand-in for Unity's Android bridge (the device): no Java runs here, every call answers its type's default
// (a Java object answers an inert stand-in object, whose calls answer defaults in turn).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void Call(string methodName, params object[] args) { Log(methodName); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { Log(methodName); return Answer<ReturnType>(methodName); }
        public void CallStatic(string methodName, params object[] args) { Log(methodName); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { Log(methodName); return Answer<ReturnType>(methodName); }
        public FieldType GetStatic<FieldType>(string fieldName) { return Answer<FieldType>(fieldName); }
        public void Dispose() { }

        T Answer<T>(string member)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T) (object) new AndroidJavaObject(className + "." + member) : default(T);
        }

        void Log(string methodName) { Debug.Log("AndroidJavaObject::" + methodName + " - " + className + " is not on this device"); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
