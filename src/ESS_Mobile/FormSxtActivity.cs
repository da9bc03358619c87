/*
 * Loads the bundled page MyFormSxt.html into a full-screen WebView with JavaScript on, and exposes
 * to the page a FormSxtJavaScriptInterface built around this activity, under the name "android".
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using ESS_Mobile.JavaScriptInterfaces;
using Android.Content;
using Newtonsoft.Json;
using ESS_Mobile.Models;

namespace ESS_Mobile
{
    [Activity(Label = "BE ESS", MainLauncher = false, Icon = "@drawable/ess", Theme = "@android:style/Theme.Holo.Light.NoActionBar.Fullscreen")]
    public class FormSxtActivity : Activity
    {
        public static string prefName = "MyPref";
        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        WebView formSxtwebView;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.FormSxt);
            formSxtwebView = FindViewById<WebView>(Resource.Id.formSxtwebView);
            pref = GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            formSxtwebView.Settings.JavaScriptEnabled = true;
            formSxtwebView.Settings.LightTouchEnabled = true;
            formSxtwebView.SetWebChromeClient(new WebChromeClient());
            // The interface gets only this activity; unlike the login, OTP and PIN screens, it is
            // not passed an employee number from preferences.
            FormSxtJavaScriptInterface javascriptInterface = new FormSxtJavaScriptInterface(this);
            formSxtwebView.AddJavascriptInterface(javascriptInterface, "android");
            // Loading starts last, after the interface is bound, so the page's scripts can find
            // "android" once they run.
            formSxtwebView.LoadUrl("file:///android_asset/www/MyFormSxt.html");
        }
    }
}
