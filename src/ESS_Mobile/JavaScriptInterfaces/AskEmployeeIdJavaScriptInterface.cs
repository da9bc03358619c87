/*
 * Lets page script submit an employee ID and registers the device for it. An empty ID gets a
 * toast, and any other ID starts a DeviceRegistration task. The task shows a progress dialog, then
 * posts the ID with appName "ESS" to the auth server's RequestDeviceRegistration endpoint on a
 * worker thread. If the reply's result is "True", it saves the employee number and name in the
 * "MyPref" shared preferences and opens OTPActivity. Any other outcome closes the dialog and shows
 * a failure toast.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using ESS_Mobile;
using ESS_Mobile.Models;
using Java.Interop;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace ESS_Mobile.JavaScriptInterfaces
{
    /// <summary>
    /// Derives from Java.Lang.Object so that an instance can be handed to the Java side as a script
    /// bridge.
    /// </summary>
    public class AskEmployeeIdJavaScriptInterface : Java.Lang.Object
    {
        Context context = null;

        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        public static string prefName = "MyPref";
        string authUrl = string.Empty;

        public AskEmployeeIdJavaScriptInterface(Context _context)
        {
            this.context = _context;
            pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            authUrl = this.context.Resources.GetString(Resource.String.AuthUri);
        }

        /// <summary>
        /// JavascriptInterface together with Export lets page script call this method by its name.
        /// </summary>
        [JavascriptInterface]
        [Export]
        public void GetEmployeeDetails(string empnum)
        {
            // A null or empty ID stops here with a toast and makes no network call.
            if (string.IsNullOrEmpty(empnum))
                Toast.MakeText(context, "Please enter your Employee ID", ToastLength.Short).Show();
            else 
            {
                // A new task is built on every call because an AsyncTask instance can be executed
                // only once.
                DeviceRegistration task = new DeviceRegistration(context);
                task.Execute(empnum);
            }
        }

        /// <summary>
        /// Takes the employee number as its string parameter. Progress is typed string but never
        /// published. The bool result is passed to OnPostExecute.
        /// </summary>
        public class DeviceRegistration : AsyncTask<string, string, bool>
        {
            Context context = null;
            Android.App.ProgressDialog dialog;

            ISharedPreferences pref;
            ISharedPreferencesEditor editor;
            public static string prefName = "MyPref";
            string authUrl = string.Empty;

            public DeviceRegistration(Context _context)
            {
                context = _context;
                dialog = new ProgressDialog(context);
                authUrl = context.Resources.GetString(Resource.String.AuthUri);
                pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
                editor = pref.Edit();

            }

            /// <summary>
            /// Runs on the UI thread before RunInBackground, so the dialog is on screen before the
            /// request starts.
            /// </summary>
            protected override void OnPreExecute()
            {
                dialog.SetMessage("Please wait, your mobile is registering ...");
                dialog.Show();
            }

            /// <summary>
            /// Runs on a worker thread, so blocking on .Result here does not freeze the UI.
            /// </summary>
            protected override bool RunInBackground(params string[] @params)
            {
                string empnum = @params[0];

                RegisterMobileDevice info = new RegisterMobileDevice();

                info.employeeNumber = empnum;
                info.appName = "ESS";

                var json = JsonConvert.SerializeObject(info);

                try
                {
                   using (var httpClient = new HttpClient())
                        {
                            httpClient.BaseAddress = new Uri(authUrl);
                            httpClient.DefaultRequestHeaders.Accept.Clear();
                            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            // The absolute URI is built by plain concatenation, so AuthUri must
                            // end with "/". Because the URI is absolute, BaseAddress has no effect
                            // on it.
                            var requestUri = new Uri(authUrl + "api/mobile/RequestDeviceRegistration");

                            HttpContent httpContent = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                            HttpResponseMessage responseMessage = httpClient.PostAsync(requestUri, httpContent).Result;

                            if (responseMessage.IsSuccessStatusCode)
                            {
                                var json1 = responseMessage.Content.ReadAsStringAsync().Result;
                                // The same model is reused for the reply and replaces the request
                                // object.
                                info = JsonConvert.DeserializeObject<RegisterMobileDevice>(json1);
                               
                            if (info != null)
                                {
                                    // This is an exact, case-sensitive string match, so a reply of
                                    // "true" counts as failure.
                                    if (info.result == "True")
                                    {

                                        editor.PutString("empnum", empnum);
                                        editor.PutString("empname", info.employeeName);
                                        // Commit writes synchronously, so the number and name are
                                        // saved before the next activity starts.
                                        editor.Commit();
                                        context.StartActivity(typeof(OTPActivity));

                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }

                                }
                            }
                        }
                    // A non-success status or a null deserialized body falls through to here.
                    return false;
                }
                catch (Exception)
                {

                    // Any exception, such as a network, URI or JSON error, is reported as a plain
                    // failure, and the user sees only the generic toast.
                    return false;
                }
            }

            /// <summary>
            /// Runs on the UI thread with RunInBackground's return value. It dismisses the dialog
            /// whether registration succeeded or failed.
            /// </summary>
            protected override void OnPostExecute(bool result)
            {
                dialog.Dismiss();

                if (!result)
                    Toast.MakeText(context, "Mobile Registration Failed, please try again.", ToastLength.Short).Show();
            }



        }
    }
}
