/*
 * Loads the bundled PaySlip.html into a full-screen WebView with JavaScript on, and lets its
 * scripts reach a PaySlipJavaAcriptInterface, built around this activity, as "android".
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using ESS_Mobile.JavaScriptInterfaces;
using Android.Content;

namespace ESS_Mobile
{
    [Activity(Label = "BE ESS", MainLauncher = false, Icon = "@drawable/ess", Theme = "@android:style/Theme.Holo.Light.NoActionBar.Fullscreen")]
    public class PaySlipActivity : Activity
    {
        WebView paySlipWebView;
        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        public static string prefName = "MyPref";
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PaySlip);
            paySlipWebView = FindViewById<WebView>(Resource.Id.paySlipWebView);
            pref = GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();           
            paySlipWebView.Settings.JavaScriptEnabled = true;
            paySlipWebView.Settings.LightTouchEnabled = true;
            paySlipWebView.SetWebChromeClient(new WebChromeClient());            
            // No employee number is read from preferences here; the interface gets only the
            // activity.
            PaySlipJavaAcriptInterface javascriptInterface = new PaySlipJavaAcriptInterface(this);
            paySlipWebView.AddJavascriptInterface(javascriptInterface, "android");
            // The page is loaded after the interface is bound, so its scripts find "android" when
            // they run.
            paySlipWebView.LoadUrl("file:///android_asset/www/PaySlip.html");
            
        }
    }    
}
