/*
 * Loads the bundled MyProfile.html into a full-screen WebView with JavaScript on, and exposes to
 * the page a ProfileJavaScriptInterface built around this activity, as "android". Unlike the
 * login, OTP and PIN screens, it passes no stored employee number to its interface.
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
    public class MyProfileActivity : Activity
    {
        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        public static string prefName = "MyPref";
        WebView profileWebView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Profile);
            profileWebView = FindViewById<WebView>(Resource.Id.profileWebView);            
            // Opened like every other screen here, though this class reads no key from it.
            pref = GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            profileWebView.Settings.JavaScriptEnabled = true;
            profileWebView.Settings.LightTouchEnabled = true;
            profileWebView.SetWebChromeClient(new WebChromeClient());                      
            ProfileJavaScriptInterface javascriptInterface = new ProfileJavaScriptInterface(this);
            profileWebView.AddJavascriptInterface(javascriptInterface, "android");
            profileWebView.LoadUrl("file:///android_asset/www/MyProfile.html");

        }
        /// <summary>
        /// Only defers to the base restart, so the page is not reloaded when the user returns to
        /// this screen.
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
