// Stand-in for Mono.Android's Android.Widget toasts, Android.Net.Uri, Android.Manifest and Android.Runtime.
using System;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        string text;

        /// <summary>
        /// The context and duration are ignored; Show only logs the text and adds it to
        /// Device.Toasts.
        /// </summary>
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast { text = text };
        }

        public void Show()
        {
            Console.WriteLine("[toast] " + text);
            Device.Toasts.Add(text);
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string uri;

        Uri(string uri)
        {
            this.uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return uri;
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // On a device this renumbers the ids of library resources; the app has none.
        public static void UpdateIdValues()
        {
        }
    }
}
