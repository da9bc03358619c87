/*
 * Entry screen of the app, since MainLauncher is true. It checks the shared "MyPref" store for a
 * "Pin": with none it starts AskEmpIdActivity, otherwise it loads MyLogin.html in a WebView and
 * passes the stored "empnum" to a LoginJavaScriptInterface that the page reaches as "android".
 */
using System;
using Android.App;
using Android.OS;
using Android.Webkit;
using ESS_Mobile.JavaScriptInterfaces;
using Android.Content;
using Java.IO;

namespace ESS_Mobile
{
    [Activity(Label = "BE ESS", MainLauncher = true, Icon = "@drawable/ess", Theme = "@android:style/Theme.Holo.Light.NoActionBar.Fullscreen")]
    public class LoginActivity : Activity
    {
        WebView loginWebView;        
        public static string prefName = "MyPref";
        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);            
            SetContentView(Resource.Layout.Login);
            loginWebView = FindViewById<WebView>(Resource.Id.loginWebView);            
            pref = GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            string pin = pref.GetString("Pin", "");
            // A missing key also lands here, since GetString returns the "" default for it.
            if (string.IsNullOrEmpty(pin))
            {
                StartActivity(typeof(AskEmpIdActivity));
            }
            else
            {
                string empNum = pref.GetString("empnum", "");          
                loginWebView.Settings.JavaScriptEnabled = true;
                loginWebView.Settings.LightTouchEnabled = true;
                loginWebView.SetWebChromeClient(new WebChromeClient());
                LoginJavaScriptInterface javascriptInterface = new LoginJavaScriptInterface(this, empNum);
                loginWebView.AddJavascriptInterface(javascriptInterface, "android");
                loginWebView.LoadUrl("file:///android_asset/www/MyLogin.html");
            }
        }
        protected override void OnRestart()
         {
            try
            {
                // Reruns the whole OnCreate on every restart instead of base.OnRestart, so the pin
                // check is repeated; for example, if a "Pin" exists when the user comes back, the
                // login page is loaded rather than AskEmpIdActivity being started again.
                OnCreate(null);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }    
}
