// Stand-in for Mono.Android's Android.Content: the context, shared preferences, intents and permissions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
    public class Context
    {
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        /// <summary>
        /// Unlike Android, which keeps each named file on storage, this stub ignores the mode and
        /// keeps the values in memory in Device.Preferences, so they last only until Device.Reset.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            if (!Device.Preferences.TryGetValue(name, out Dictionary<string, string> values))
                Device.Preferences[name] = values = new Dictionary<string, string>();
            return new SharedPreferences(values);
        }

        public void StartActivity(Type type)
        {
            Device.Start(type);
        }

        /// <summary>
        /// An intent with no component is only recorded by Device.HandOn and never fails; Android
        /// throws ActivityNotFoundException when no installed app handles it.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            if (intent.Component != null)
                Device.Start(intent.Component);
            else
                Device.HandOn(intent);
        }
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly Dictionary<string, string> values;
        readonly Dictionary<string, string> edits = new Dictionary<string, string>();

        public SharedPreferences(Dictionary<string, string> values)
        {
            this.values = values;
        }

        public string GetString(string key, string defValue)
        {
            return values.TryGetValue(key, out string value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit()
        {
            return new SharedPreferences(values);
        }

        /// <summary>
        /// A null value is stored as null, so GetString then returns null rather than the default;
        /// Android treats putString with null as removing the key.
        /// </summary>
        public ISharedPreferencesEditor PutString(string key, string value)
        {
            edits[key] = value;
            return this;
        }

        /// <summary>
        /// This always returns true and writes nothing to storage, unlike Android's commit, which
        /// can return false when the write fails.
        /// </summary>
        public bool Commit()
        {
            foreach (KeyValuePair<string, string> edit in edits)
                values[edit.Key] = edit.Value;
            edits.Clear();
            return true;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        MultipleTask = 0x8000000,
        NewTask = 0x10000000
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";

        public Intent(Context packageContext, System.Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public System.Type Component { get; }
        public string Action { get; }
        public ActivityFlags Flags { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public Intent Target { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        /// <summary>
        /// The title is dropped, so nothing like Android's chooser title travels with the intent;
        /// only the target is kept.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser) { Target = target };
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        /// <summary>
        /// The id is turned into a field name of the app's Resource.String class and looked up in
        /// Resources/values/Strings.xml beside the app assembly. Unlike Android, no locale or other
        /// values folders are tried, escape sequences in the text are not processed, and a missing
        /// name throws ArgumentException instead of Resources.NotFoundException.
        /// </summary>
        public string GetString(int id)
        {
            string name = Device.ResourceName("String", id);
            XElement value = XDocument.Load(Device.AppFile("Resources/values/Strings.xml")).Root
                .Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name);
            if (value == null)
                throw new ArgumentException("No string resource named " + name);
            return value.Value;
        }
    }
}
