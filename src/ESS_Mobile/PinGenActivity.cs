/*
 * Shows the bundled MyPinGeneration.html in a full-screen WebView. It binds a
 * PinGenJavaScriptInterface, built with this activity and the stored "empnum", for the page's
 * scripts under the name "android".
 */
using System;
using Android.App;
using Android.OS;
using Android.Webkit;
using ESS_Mobile.JavaScriptInterfaces;
using Android.Content;

namespace ESS_Mobile
{
    [Activity(Label = "BE ESS", MainLauncher = false, Icon = "@drawable/ess", Theme = "@android:style/Theme.Holo.Light.NoActionBar.Fullscreen")]
    public class PinGenActivity : Activity
    {
        WebView pinGenWebView ;        
        public static string prefName = "MyPref";
        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PinGen);
            pinGenWebView = FindViewById<WebView>(Resource.Id.pinGenWebView);
            pref = GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            // Read once at creation, with a "" default covering a missing key. Later changes to
            // the store reach the interface only when the activity is created again.
            string empNum = pref.GetString("empnum", "");            
            pinGenWebView.Settings.JavaScriptEnabled = true;
            pinGenWebView.Settings.LightTouchEnabled = true;
            pinGenWebView.SetWebChromeClient(new WebChromeClient());
            PinGenJavaScriptInterface javascriptInterface = new PinGenJavaScriptInterface(this, empNum);
            pinGenWebView.AddJavascriptInterface(javascriptInterface, "android");
            pinGenWebView.LoadUrl("file:///android_asset/www/MyPinGeneration.html");                                           
        }

        /// <summary>
        /// Only defers to the base restart; OnCreate does not run again, so the page and employee
        /// number stay as first loaded.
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
