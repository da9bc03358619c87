/*
 * Connects the PIN-setup web page to native code: the page reads a display label for the employee
 * and submits the PIN the user chose. PinSetting passes the client identifier from preferences and
 * the PIN to PinSettingTask. That task posts them to the SetPIN endpoint under AuthUri with no
 * AUTH_TOKEN header; the token comes back in this call's reply. When the reply's result is "True",
 * the returned token and the PIN are saved to MyPref and LoginActivity is started. Any other
 * outcome shows a failure toast once the progress dialog closes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using ESS_Mobile.Models;
using Java.Interop;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace ESS_Mobile.JavaScriptInterfaces
{
    public class PinGenJavaScriptInterface : Java.Lang.Object
    {
        private static object collisionLock = new object();
        Context context;
        public static string prefName = "MyPref";
        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        string employeeNumber = string.Empty;
        string employeeName = string.Empty;
        string serviceUrl = string.Empty;
        string appName = string.Empty;
        string authUrl = string.Empty;
        string clientUniqueIdentifier = string.Empty;
        /// <summary>
        /// Unlike the other bridges, this one takes the employee number from the caller instead of
        /// from preferences.
        /// </summary>
        public PinGenJavaScriptInterface(Context _context, string _employeeNumber)
        {
            context = _context;
            pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            employeeNumber = _employeeNumber;
            serviceUrl = context.Resources.GetString(Resource.String.ServiceUri);
            appName = context.Resources.GetString(Resource.String.ApplicationName);
            authUrl = context.Resources.GetString(Resource.String.AuthUri);
            employeeName = pref.GetString("empname", "");
            clientUniqueIdentifier = pref.GetString("UniqueId", "");
        }
        /// <summary>
        /// Getting employee informatin to display in the landing screen
        /// </summary>
        /// <returns></returns>
        [JavascriptInterface]
        [Export]
        public string GetEmployeeInfo()
        {
            // A name "N" and number "7" give "N(7)"; with no stored name the label is just "(7)".
            return employeeName + "(" + employeeNumber + ")";
        }
        /// <summary>
        /// Setting PIN
        /// </summary>
        /// <param name="pin"></param>
        [JavascriptInterface]
        [Export]
        public void PinSetting(string pin)
        {
            PinSettingTask task = new PinSettingTask(context);
            // Returns to the page at once without an outcome. The user sees the result as a toast
            // on failure or as the switch to LoginActivity on success.
            task.Execute(clientUniqueIdentifier, pin);        
        }
        /// <summary>
        /// Call order: OnPreExecute shows the dialog, RunInBackground performs the request on a
        /// worker thread, and OnPostExecute closes the dialog and reports failure.
        /// </summary>
        public class PinSettingTask : AsyncTask<string, string, bool>
        {
            Context context;
            ProgressDialog dialog;
            public static string prefName = "MyPref";
            ISharedPreferences pref;
            ISharedPreferencesEditor editor;
            string authUrl = string.Empty;
            string appName = string.Empty;
            public PinSettingTask(Context _context)
            {
                context = _context;
                dialog = new ProgressDialog(context);
                authUrl = context.Resources.GetString(Resource.String.AuthUri);
                appName = context.Resources.GetString(Resource.String.ApplicationName);
                pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
                editor = pref.Edit();
            }
            /// <summary>
            /// Show progress dialog before executing the task
            /// </summary>
            protected override void OnPreExecute()
            {
                dialog.SetMessage("Registering your PIN, please wait ...");
                dialog.Show();
            }
            /// <summary>
            /// Backgrouond task
            /// </summary>
            /// <param name="params"></param>
            /// <returns></returns>
            protected override bool RunInBackground(params string[] @params)
            {
                // params[0] is the client identifier and params[1] the PIN, in the order
                // PinSetting passes them.
                string clientUniqueIdentifier = @params[0];
                string strPin = @params[1];
                try
                {
                    using (var httpClient = new HttpClient())
                    {
                        httpClient.BaseAddress = new Uri(authUrl);
                        httpClient.DefaultRequestHeaders.Accept.Clear();
                        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                        // AuthUri must end with a slash for this concatenation to form a valid
                        // path; BaseAddress is ignored because the URI is absolute.
                        Uri requestUri = new Uri(authUrl + "api/mobile/SetPIN");
                        RegisterMobileDevice mobileDevice = new RegisterMobileDevice();
                        mobileDevice.clientUniqueIdentifier = clientUniqueIdentifier;
                        mobileDevice.pin = strPin;
                        var jsonSerializedModel = JsonConvert.SerializeObject(mobileDevice);
                        HttpContent content = new StringContent(jsonSerializedModel, Encoding.UTF8, "application/json");

                        HttpResponseMessage httpResponseMessage = httpClient.PostAsync(requestUri, content).Result;
                        if (httpResponseMessage.IsSuccessStatusCode)
                        {
                            string det = httpResponseMessage.Content.ReadAsStringAsync().Result;
                            var model = JsonConvert.DeserializeObject<RegisterMobileDevice>(det);
                            if (model != null)
                            {
                                // The comparison is exact and case-sensitive, so "true" or "TRUE"
                                // counts as failure.
                                if (model.result == "True")
                                {
                                    // Commit writes synchronously, so the token and PIN are stored
                                    // before LoginActivity is started.
                                    editor.PutString("Token", model.token);
                                    editor.PutString("Pin", strPin);
                                    editor.Commit();
                                    Intent intent = new Intent(context, typeof(LoginActivity));
                                    intent.AddFlags(ActivityFlags.NewTask);
                                    intent.AddFlags(ActivityFlags.MultipleTask);
                                    context.StartActivity(intent);
                                    return true;
                                }
                                else
                                    return false;
                            }
                        }
                        // Reached for an unsuccessful status or for a reply that deserializes to
                        // null.
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            /// <summary>
            /// Post operation after registration
            /// </summary>
            /// <param name="result"></param>
            protected override void OnPostExecute(bool result)
            {
                dialog.Dismiss();
                // Every false result, whether from a rejected PIN, a bad status or an exception,
                // gets the same toast.
                if (result == false)
                    Android.Widget.Toast.MakeText(context, "Pin Registration failed, please try again.", Android.Widget.ToastLength.Short).Show();
            }
        }
    }
}
