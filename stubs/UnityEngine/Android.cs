// Stand-in for Unity's Android bridge (the device): no Java runs here, every call answers its type's default.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void Call(string methodName, params object[] args) { Log(methodName); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { Log(methodName); return default(ReturnType); }
        public void CallStatic(string methodName, params object[] args) { Log(methodName); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { Log(methodName); return default(ReturnType); }
        public FieldType GetStatic<FieldType>(string fieldName) { return default(FieldType); }
        public void Dispose() { }

        void Log(string methodName) { Debug.Log("AndroidJavaObject::" + methodName + " - " + className + " is not on this device"); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
