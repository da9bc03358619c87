/*
 * Shows the bundled page AskEmpId.html in a full-screen WebView and lets that page's scripts call
 * an AskEmployeeIdJavaScriptInterface built around this activity. LoginActivity starts this screen
 * when the shared "MyPref" store has no "Pin" value.
 */
using System;
using Android.App;
using Android.OS;
using Android.Webkit;
using ESS_Mobile.JavaScriptInterfaces;
using Android.Content;

namespace ESS_Mobile
{
    [Activity(Label = "BE ESS" ,MainLauncher =false,Icon ="@drawable/ess",Theme="@android:style/Theme.Holo.Light.NoActionBar.Fullscreen")]
    public class AskEmpIdActivity : Activity
    {
        WebView empWebView;        
        /// <summary>
        /// Same preference file name as the other activities, so all of them read and write one
        /// shared store.
        /// </summary>
        public static string prefName = "MyPref";
        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AskEmpId);
            empWebView = FindViewById<WebView>(Resource.Id.empWebView);
            pref = GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            empWebView.Settings.JavaScriptEnabled = true;
            empWebView.Settings.LightTouchEnabled = true;
            empWebView.SetWebChromeClient(new WebChromeClient());
            AskEmployeeIdJavaScriptInterface javascriptInterface = new AskEmployeeIdJavaScriptInterface(this);
            // Scripts in the page reach the interface object through the global name "android", so
            // the HTML must use that exact name.
            empWebView.AddJavascriptInterface(javascriptInterface, "android");
            empWebView.LoadUrl("file:///android_asset/www/AskEmpId.html");

        }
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
