/*
 * Shows the bundled MyOTPVerification.html in a full-screen WebView and gives its scripts an
 * OTPVerificationJavaScriptInterface under the name "android". The interface is built with this
 * activity and the employee number read from the shared "MyPref" store.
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
    public class OTPActivity : Activity
    {
        WebView oTPWebView;       
        public static string prefName = "MyPref";
        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.OTP);
            oTPWebView = FindViewById<WebView>(Resource.Id.oTPWebView);
            pref = GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();            
            // Empty when "empnum" has never been stored, since "" is the default; the interface
            // then gets an empty string, not null.
            string empNum = pref.GetString("empnum", "");
            oTPWebView.Settings.JavaScriptEnabled = true;
            oTPWebView.Settings.LightTouchEnabled = true;
            oTPWebView.SetWebChromeClient(new WebChromeClient());
            OTPVerificationJavaScriptInterface javascriptInterface = new OTPVerificationJavaScriptInterface(this, empNum);
            oTPWebView.AddJavascriptInterface(javascriptInterface, "android");
            oTPWebView.LoadUrl("file:///android_asset/www/MyOTPVerification.html");
            
        }
        /// <summary>
        /// Only defers to the base restart, so the page and the employee number are not reloaded on
        /// return to this screen.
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
