// Stand-in for the Android device itself: it launches the app, keeps the activity stack,
// answers Back, and records what the app shows (toasts, progress dialogs) and hands on to other apps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Webkit;

namespace Android
{
    public static class Device
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public static Assembly App { get; private set; }
        public static List<Activity> Activities { get; } = new List<Activity>();
        public static List<string> Toasts { get; } = new List<string>();
        public static List<string> Dialogs { get; } = new List<string>();
        public static List<Intent> HandedOn { get; } = new List<Intent>();
        public static string ExternalStorage { get; } = Path.Combine(Path.GetTempPath(), "EssDevice-" + System.Environment.ProcessId);
        internal static Dictionary<string, Dictionary<string, string>> Preferences { get; } = new Dictionary<string, Dictionary<string, string>>();
        internal static HashSet<string> Granted { get; } = new HashSet<string>();

        public static Activity Top => Activities.LastOrDefault();

        public static WebView TopWebView => Top?.Views.Values.OfType<WebView>().FirstOrDefault();

        static Device()
        {
            Reset();
        }

        public static void Reset()
        {
            Activities.Clear();
            Toasts.Clear();
            Dialogs.Clear();
            HandedOn.Clear();
            Preferences.Clear();
            Granted.Clear();
            if (Directory.Exists(ExternalStorage))
                Directory.Delete(ExternalStorage, true);
            Directory.CreateDirectory(Path.Combine(ExternalStorage, Android.OS.Environment.DirectoryDownloads));
        }

        public static Activity Launch(Assembly app)
        {
            App = app;
            Manifest = XDocument.Load(AppFile("Properties/AndroidManifest.xml"));
            Activities.Clear();
            // The main activity is the first app type whose ActivityAttribute sets MainLauncher,
            // not one picked through manifest intent filters; First throws if there is none.
            Type main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Start(main);
        }

        /// <summary>
        /// The top activity is dropped with no pause, stop or destroy step, and the one below only
        /// gets Restart; with an empty stack RemoveAt throws, where a device would simply leave the
        /// app.
        /// </summary>
        public static void Back()
        {
            Activities.RemoveAt(Activities.Count - 1);
            Top?.Restart();
        }

        internal static Activity Start(Type type)
        {
            Console.WriteLine("[activity] " + type.Name);
            var activity = (Activity)Activator.CreateInstance(type);
            Activities.Add(activity);
            activity.Create();
            return activity;
        }

        internal static void HandOn(Intent intent)
        {
            Console.WriteLine("[intent] " + intent.Action + " handed to another app");
            HandedOn.Add(intent);
        }

        internal static string ResourceName(string kind, int id)
        {
            Type type = App.GetTypes().First(t => t.Name == "Resource" && !t.IsNested).GetNestedType(kind);
            FieldInfo field = type.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
            if (field == null)
                throw new ArgumentException("No " + kind + " resource with id " + id);
            return field.Name;
        }

        internal static string AppFile(string path)
        {
            return Path.Combine(Path.GetDirectoryName(App.Location), path);
        }

        internal static XDocument Manifest { get; private set; }

        internal static bool Declares(string permission)
        {
            return Manifest.Root.Elements("uses-permission").Any(e => (string)e.Attribute(AndroidNs + "name") == permission);
        }
    }
}
