// Stand-in for Mono.Android's Android.App: activities, their attribute and the progress dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    public class Activity : Context
    {
        internal Dictionary<string, View> Views { get; private set; } = new Dictionary<string, View>();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnRestart()
        {
        }

        internal void Create()
        {
            OnCreate(null);
        }

        internal void Restart()
        {
            OnRestart();
        }

        public void SetContentView(int layoutResID)
        {
            string name = Device.ResourceName("Layout", layoutResID);
            XDocument layout = XDocument.Load(Device.AppFile("Resources/layout/" + name + ".axml"));
            Views = layout.Descendants()
                .Where(e => e.Attribute(Device.AndroidNs + "id") != null)
                .ToDictionary(e => ((string)e.Attribute(Device.AndroidNs + "id")).Split('/').Last(),
                              e => e.Name.LocalName == "WebView" ? new WebView(this) : new View(this));
        }

        public T FindViewById<T>(int id) where T : View
        {
            Views.TryGetValue(Device.ResourceName("Id", id), out View view);
            return (T)view;
        }

        // The device runs the app on one thread, which is its UI thread.
        public void RunOnUiThread(Action action)
        {
            action();
        }

        public Permission CheckSelfPermission(string permission)
        {
            bool granted = Device.Granted.Contains(permission) || (permission == Manifest.Permission.Internet && Device.Declares(permission));
            return granted ? Permission.Granted : Permission.Denied;
        }

        /// <summary>
        /// Unlike Android, which asks the user and reports the answer later, this stub decides at
        /// once, granting each permission the app declares, and calls OnRequestPermissionsResult
        /// before it returns.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Permission[] results = permissions.Select(p => Device.Declares(p) ? Permission.Granted : Permission.Denied).ToArray();
            for (int i = 0; i < permissions.Length; i++)
                if (results[i] == Permission.Granted)
                    Device.Granted.Add(permissions[i]);
            OnRequestPermissionsResult(requestCode, permissions, results);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public class ProgressDialog
    {
        string message = string.Empty;
        bool showing;

        /// <summary>
        /// The context is ignored, and nothing is drawn: Show writes the message to the console and
        /// adds it to Device.Dialogs, and Hide removes it again.
        /// </summary>
        public ProgressDialog(Context context)
        {
        }

        public void SetMessage(string message)
        {
            this.message = message;
        }

        public void Show()
        {
            if (showing)
                return;
            showing = true;
            Console.WriteLine("[dialog] " + message);
            Device.Dialogs.Add(message);
        }

        public void Hide()
        {
            if (showing)
                Device.Dialogs.Remove(message);
            showing = false;
        }

        public void Dismiss()
        {
            Hide();
        }
    }
}
