// Stand-in for the phone's native side (UnityEngine.AndroidJavaClass/AndroidJavaObject). This is a
// standalone player, so no Java class exists: calls do nothing and return the type's default; a
// Java object asked for (an activity, say) is another such object.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => Default<T>(methodName);
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) => Default<T>(methodName);
        public T Get<T>(string fieldName) => Default<T>(fieldName);
        public T GetStatic<T>(string fieldName) => Default<T>(fieldName);

        static T Default<T>(string name) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name) : default(T);
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
