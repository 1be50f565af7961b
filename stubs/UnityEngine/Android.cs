// Stand-in for Unity's Android Java bridge: there is no Java here; a static field gives a blank object, and a call is written to standard error and answers the type's default.
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public T Call<T>(string methodName, params object[] args) { System.Console.Error.WriteLine("[Android] " + methodName + " " + string.Join(" ", args)); return default(T); }
        public T GetStatic<T>(string fieldName) { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
