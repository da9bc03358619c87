/*
 * Dashboard screen. On creation it asks at run time for storage, internet and phone-state
 * permissions, then loads Dashboard.html in a WebView. The page's scripts reach a
 * DashboardJavaSciptInterface as "android", built with the employee number and name from the
 * shared "MyPref" store. Each permission request carries its own request code, and
 * OnRequestPermissionsResult uses that code to show a short toast saying whether access was given
 * or denied.
 */
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using ESS_Mobile.JavaScriptInterfaces;
using Environment = Android.OS.Environment;
using System;
using Java.IO;

namespace ESS_Mobile
{
    [Activity(Label = "BE ESS", MainLauncher = false, Icon = "@drawable/ess", Theme = "@android:style/Theme.Holo.Light.NoActionBar.Fullscreen")]
    public class MainActivity : Activity
    {
        public static string prefName = "MyPref";
        WebView dashBoardWebView;        
        Android.Content.ISharedPreferences pref;
        Android.Content.ISharedPreferencesEditor editor;
        /// <summary>
        /// Request codes. Each is sent with exactly one permission and picked out again by the
        /// switch in OnRequestPermissionsResult, so the four values must stay distinct.
        /// </summary>
        const int WRITE_EXTERNAL_STORAGE_PERMISSION = 0;
        const int INTERNET_PERMISSION = 1;
        const int READ_PHONESTATE_PERMISSION = 2;
        const int READ_EXTERNAL_STORAGE_PERMISSION = 3;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Main);
            dashBoardWebView = FindViewById<WebView>(Resource.Id.dashBoardWebView);
            // Permission requests are answered asynchronously, so the dashboard page is set up and
            // loaded without waiting for the user's choices.
            CheckforVersion();
            pref = GetSharedPreferences(prefName, Android.Content.FileCreationMode.Private);
            editor = pref.Edit();
            // Missing keys come back as empty strings, so the interface receives "" rather than
            // null when nothing has been stored yet.
            string empNum = pref.GetString("empnum", "");
            string empName = pref.GetString("empname", "");            
            dashBoardWebView.Settings.JavaScriptEnabled = true;
            dashBoardWebView.Settings.LightTouchEnabled = true;
            dashBoardWebView.SetWebChromeClient(new WebChromeClient());
            DashboardJavaSciptInterface javascriptInterface = new DashboardJavaSciptInterface(this, empNum, empName);
            dashBoardWebView.AddJavascriptInterface(javascriptInterface, "android");            
            dashBoardWebView.LoadUrl("file:///android_asset/www/Dashboard.html");
            
        }

        public void CheckforVersion()
        {
            // Runtime permission prompts exist from API level 23; on older versions the method
            // does nothing, since permissions are granted at install.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
            {
                // Each permission is checked and requested on its own, so up to four separate
                // requests can be issued one after another.
                if (CheckSelfPermission(Manifest.Permission.WriteExternalStorage) != Permission.Granted)
                {
                    RequestPermissions(new string[] { Manifest.Permission.WriteExternalStorage }, WRITE_EXTERNAL_STORAGE_PERMISSION);
                }

                // Internet is a normal permission, granted at install when declared in the
                // manifest, so this check normally finds it granted.
                if (CheckSelfPermission(Manifest.Permission.Internet) != Permission.Granted)
                {
                    RequestPermissions(new string[] { Manifest.Permission.Internet }, INTERNET_PERMISSION);
                }

                if (CheckSelfPermission(Manifest.Permission.ReadExternalStorage) != Permission.Granted)
                {
                    RequestPermissions(new string[] { Manifest.Permission.ReadExternalStorage }, READ_EXTERNAL_STORAGE_PERMISSION);

                }

                if (CheckSelfPermission(Manifest.Permission.ReadPhoneState) != Permission.Granted)
                {                    
                    RequestPermissions(new string[] { Manifest.Permission.ReadPhoneState }, READ_PHONESTATE_PERMISSION);
                }
                return;
            }                        
        }

        /// <summary>
        /// Matches the request code against the constants above; an unknown code falls through the
        /// switch with no effect.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            switch (requestCode)
            {
                case WRITE_EXTERNAL_STORAGE_PERMISSION:
                    // An empty result array, as when the prompt is dismissed or interrupted, shows
                    // no toast. Only the first entry is read because each request named one
                    // permission.
                    if (grantResults.Length > 0)
                    {
                        if (grantResults[0] == Permission.Granted)
                        {
                            Toast.MakeText(this, "Write External Storage Access is given", ToastLength.Short).Show();
                        }
                        else
                        {
                            Toast.MakeText(this, "Write External Storage Access Denied", ToastLength.Short).Show();
                        }
                    }
                    break;
                case READ_EXTERNAL_STORAGE_PERMISSION:
                    if (grantResults.Length > 0)
                    {
                        if (grantResults[0] == Permission.Granted)
                        {
                            Toast.MakeText(this, "Read External Storage Access is given", ToastLength.Short).Show();
                        }
                        else
                        {
                            Toast.MakeText(this, "Read External Storage Access Denied", ToastLength.Short).Show();
                        }
                    }
                    break;
                case INTERNET_PERMISSION:
                    if (grantResults.Length > 0)
                    {
                        if (grantResults[0] == Permission.Granted)
                        {
                            Toast.MakeText(this, "Internet Access is given", ToastLength.Short).Show();
                        }
                        else
                        {
                            Toast.MakeText(this, "Internet Access Denied", ToastLength.Short).Show();
                        }
                    }break;
                case READ_PHONESTATE_PERMISSION:
                    if (grantResults.Length > 0)
                    {
                        if (grantResults[0] == Permission.Granted)
                        {
                            Toast.MakeText(this, "Read Phone State Access is given", ToastLength.Short).Show();
                        }
                        else
                        {
                            Toast.MakeText(this, "Read Phone State Access Denied", ToastLength.Short).Show();
                        }
                    }
                    break;                
            }            
        }
        /// <summary>
        /// Only defers to the base restart; the catch rethrows the same exception unchanged,
        /// keeping its stack trace.
        /// </summary>
        protected override void OnRestart()
        {
            try
            {
                base.OnRestart();
            }
            catch (Exception)
            {
                throw;
            }
        }        
    }    
}
