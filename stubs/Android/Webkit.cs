// Stand-in for Mono.Android's Android.Webkit and Android.Views: the WebView with its JavaScript
// interfaces, and the MIME type map (answered by the MimeTypesMap package).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Views;
using Java.Interop;

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
        }
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class WebChromeClient
    {
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool LightTouchEnabled { get; set; }
    }

    public class WebView : View
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();

        /// <summary>
        /// The client is ignored here.
        /// </summary>
        public void SetWebChromeClient(WebChromeClient client)
        {
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
            JavascriptInterfaces[interfaceName] = obj;
        }

        /// <summary>
        /// The URL is only logged and kept in Url; no page loads and no script runs, so tests drive
        /// the interfaces through Call.
        /// </summary>
        public void LoadUrl(string url)
        {
            Console.WriteLine("[webview] " + url);
            Url = url;
        }

        public static IEnumerable<MethodInfo> ExportedMethods(Java.Lang.Object obj)
        {
            return obj.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.GetCustomAttribute<ExportAttribute>() != null);
        }

        // What the page's script does when it calls interfaceName.method(args).
        public object Call(string interfaceName, string method, params object[] args)
        {
            Java.Lang.Object obj = JavascriptInterfaces[interfaceName];
            MethodInfo info = ExportedMethods(obj).First(m => m.Name == method && m.GetParameters().Length == args.Length);
            object[] values = info.GetParameters()
                .Select((p, i) => args[i] == null ? null : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture))
                .ToArray();
            try
            {
                return info.Invoke(obj, values);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public class MimeTypeMap
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public static string GetFileExtensionFromUrl(string url)
        {
            string name = url.Split('#')[0].Split('?')[0];
            name = name.Substring(name.LastIndexOf('/') + 1);
            int dot = name.LastIndexOf('.');
            return dot < 0 ? string.Empty : name.Substring(dot + 1);
        }

        /// <summary>
        /// For an unknown extension MimeTypesMap returns its fallback type,
        /// application/octet-stream, where Android's own map returns null.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return null;
            return HeyRed.Mime.MimeTypesMap.GetMimeType("file." + extension);
        }
    }
}
