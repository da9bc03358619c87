// Stand-in for Mono.Android's Java.Lang.Object, Java.Interop.ExportAttribute and the Java.IO files,
// for Android Support's FileProvider and for Xam.Plugin.Connectivity.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname)
        {
            AbsolutePath = Path.GetFullPath(pathname);
        }

        public string AbsolutePath { get; }

        public bool Exists()
        {
            return System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
        }

        public bool CreateNewFile()
        {
            if (Exists())
                return false;
            System.IO.File.Create(AbsolutePath).Dispose();
            return true;
        }
    }

    public class FileOutputStream
    {
        readonly FileStream stream;

        public FileOutputStream(string name)
        {
            stream = new FileStream(name, FileMode.Create);
        }

        public void Write(byte[] buffer)
        {
            stream.Write(buffer, 0, buffer.Length);
        }

        public void Flush()
        {
            stream.Flush();
        }

        public void Close()
        {
            stream.Dispose();
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class FileProvider
    {
        /// <summary>
        /// Unlike the support library, which maps files through the provider's paths meta-data and
        /// rejects files outside them, this stub builds the path relative to Device.ExternalStorage
        /// with no root name and no such check, and throws ArgumentException, not
        /// IllegalArgumentException, when no provider matches.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            XElement provider = Android.Device.Manifest.Root.Element("application")?.Elements("provider")
                .FirstOrDefault(p => ((string)p.Attribute(Android.Device.AndroidNs + "authorities") ?? "").Split(';').Contains(authority));
            if (provider == null)
                throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            string path = Path.GetRelativePath(Android.Device.ExternalStorage, file.AbsolutePath).Replace('\\', '/');
            return Android.Net.Uri.Parse("content://" + authority + "/" + path);
        }
    }
}

namespace Plugin.Connectivity
{
    public class Connectivity
    {
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
    }

    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }
}
