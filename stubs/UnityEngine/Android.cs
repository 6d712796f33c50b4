// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject): only the activity, Uri and
// Intent calls that the game makes; what the phone would do is recorded in events for the host to show.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public static readonly List<string> events = new List<string>();
        public static string packageName = "com.example.game";

        private readonly string className;
        private readonly string text;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            if (className == "android.content.Intent")
                text = args[0] + (args.Length > 1 ? " " + args[1] : "");
            else if (args.Length > 0)
                throw new NotSupportedException(className);
        }

        private AndroidJavaObject(string className, string text)
        {
            this.className = className;
            this.text = text;
        }

        public override string ToString() => text;

        public T GetStatic<T>(string fieldName) => fieldName == "currentActivity" && className == "com.unity3d.player.UnityPlayer"
            ? (T)(object)new AndroidJavaObject("android.app.Activity", "activity")
            : throw new NotSupportedException(className + "." + fieldName);

        public T CallStatic<T>(string methodName, params object[] args) => methodName == "fromParts" && className == "android.net.Uri"
            ? (T)(object)new AndroidJavaObject(className, args[0] + ":" + args[1])
            : throw new NotSupportedException(className + "." + methodName);

        public void Call(string methodName, params object[] args) => Call<object>(methodName, args);

        public T Call<T>(string methodName, params object[] args)
        {
            switch (className + "." + methodName)
            {
                case "android.app.Activity.getPackageName":
                    return (T)(object)packageName;
                case "android.app.Activity.startActivity":
                    events.Add("opened " + args[0]);
                    return default;
                case "android.app.Activity.moveTaskToBack":
                    events.Add("moved to the background");
                    return (T)(object)true;
                case "android.content.Intent.addCategory":
                case "android.content.Intent.setFlags":
                    return (T)(object)this;
                default:
                    throw new NotSupportedException(className + "." + methodName);
            }
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
