/*
 * Connects a WebView login page to a PIN login against an authentication service, and to a request
 * to reset the PIN. The exported methods read the stored client identifier from the "MyPref"
 * shared preferences and pass it to AsyncTask subclasses. Those tasks make blocking HttpClient
 * calls in RunInBackground while a progress dialog is shown. When the PIN check succeeds, the
 * returned token and the PIN are saved. The profile and picture are then fetched, using that token
 * and the client identifier as headers, and each is cached in the same preferences before
 * MainActivity starts. The reset task opens OTPActivity when the reply is exactly "True", and any
 * failure in either task ends as a toast.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Widget;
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
    /// Exposed to page JavaScript through the Export methods. All preference values are read once
    /// in the constructor, so changes made later by the tasks are not seen by this instance.
    /// </summary>
    public class LoginJavaScriptInterface : Java.Lang.Object
    {
        public static String prefName = "MyPref";
        private Context context;
        private ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        /// <summary>
        /// Comes from the constructor argument, while employeeName is read from the "empname"
        /// preference written during device registration.
        /// </summary>
        string employeeNumber = string.Empty;
        string employeeName = string.Empty;
        public LoginJavaScriptInterface(Context _context, string _employeeNumber)
        {
            employeeNumber = _employeeNumber;
            context = _context;
            // The service and auth URLs are used as prefixes, and endpoint paths are appended by
            // plain string concatenation, so these resources must end with a path separator to
            // form valid URIs.
            serviceUrl = context.Resources.GetString(Resource.String.ServiceUri);
            appName = context.Resources.GetString(Resource.String.ApplicationName);
            authUrl = context.Resources.GetString(Resource.String.AuthUri);
            pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            // Defaults to an empty string when no identifier has been stored yet, and it is then
            // sent to the server as-is.
            clientUniqueIdentifier = pref.GetString("UniqueId", "");
            pin = pref.GetString("Pin", "");
            employeeName = pref.GetString("empname", "");
        }
        static Object collisionLock = new Object();
        string serviceUrl = string.Empty;
        string appName = string.Empty;
        string authUrl = string.Empty;
        string clientUniqueIdentifier = string.Empty;
        string pin = string.Empty;
        [JavascriptInterface]
        [Export]
        public string GetEmployeeInfo()
        {
            // For a stored name "A" and number "7" this returns "A(7)". With no stored name it
            // returns "(7)".
            return employeeName + "(" + employeeNumber + ")";
        }
        [JavascriptInterface]
        [Export]
        public void UserVerification(string pin)
        {
            // Generate a json string to post to the server with clientIdentifier and pin
            LoginTask task = new LoginTask(context);
            // Execute runs OnPreExecute on the UI thread and then RunInBackground with the
            // arguments in this order. RunInBackground reads index 0 as the identifier and index 1
            // as the PIN. The PIN sent is the JavaScript argument, not the stored pin field it
            // shadows.
            task.Execute(clientUniqueIdentifier, pin);
        }
        [JavascriptInterface]
        [Export]
        public void RequestforResetPin()
        {
            // Generate a json string to post to the server with clientIdentifier
            ResetPin task = new ResetPin(context);
            // Passes only the identifier. ResetPin reads it from index 0.
            task.Execute(clientUniqueIdentifier);
        }

        /// <summary>
        /// Checks the PIN, then loads profile data and the employee picture with the new token. It
        /// opens MainActivity only when every step succeeds. It reads its own copies of the
        /// preference values when constructed, independent of the outer interface.
        /// </summary>
        public class LoginTask : AsyncTask<String, String, bool>
        {
            private Context context;
            private ProgressDialog dialog;
            private ISharedPreferences pref;
            ISharedPreferencesEditor editor;
            public static String prefName = "MyPref";
            public LoginTask(Context _context)
            {
                context = _context;
                dialog = new ProgressDialog(context);
                authUrl = context.Resources.GetString(Resource.String.AuthUri);
                serviceUrl = context.Resources.GetString(Resource.String.ServiceUri);
                appName = context.Resources.GetString(Resource.String.ApplicationName);
                pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
                editor = pref.Edit();
                // The employee number for the profile and image requests comes from the "empnum"
                // preference, not from the value the outer interface was built with.
                employeeNumber = pref.GetString("empnum", "");
                clientUniqueIdentifier = pref.GetString("UniqueId", "");
                // Replaced in RunInBackground after a successful PIN check, before
                // LoadMyProfileData and LoadEmployeeImage put it in their AUTH_TOKEN header.
                token = pref.GetString("token", "");
            }
            string authUrl = string.Empty;
            string serviceUrl = string.Empty;
            string appName = string.Empty;
            string employeeNumber = string.Empty;
            string clientUniqueIdentifier = string.Empty;
            string token = string.Empty;
            protected override void OnPreExecute()
            {
                dialog.SetMessage("Logging  in ...");
                dialog.Show();
            }

            /// <summary>
            /// Each failing step returns false instead of throwing: a non-success status, a null
            /// body, a result other than "True", a non-empty message from a loader, or any
            /// exception. Only the path where everything succeeds returns true.
            /// </summary>
            protected override bool RunInBackground(params string[] @params)
            {
                string clientIdentifier = @params[0];
                string pin = @params[1];
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(authUrl);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        //  HTTP POST
                        Uri url = new Uri(authUrl + "api/mobile/ValidatePIN");

                        var mobileDevice = new RegisterMobileDevice();
                        mobileDevice.clientUniqueIdentifier = clientIdentifier;
                        mobileDevice.pin = pin;
                        var json = JsonConvert.SerializeObject(mobileDevice);
                        var content = new StringContent(json, Encoding.UTF8, "application/json");
                        // push the post content and url the poste response will hold the response
                        var postResponse = client.PostAsync(url, content).Result;
                        if (postResponse.IsSuccessStatusCode)
                        {
                            var content1 = postResponse.Content.ReadAsStringAsync().Result;
                            var result = JsonConvert.DeserializeObject<RegisterMobileDevice>(content1);
                            if (result != null)
                            {
                                // Compared to the exact string "True", so a reply such as "true"
                                // counts as a failed login.
                                if (result.result == "True")
                                {
                                    // The token is written under the key "Token" and kept in the
                                    // field for the following calls. Commit writes synchronously,
                                    // so the values are stored before the profile requests start.
                                    editor.PutString("Token", result.token);
                                    token = result.token;
                                    editor.PutString("Pin", pin);
                                    editor.Commit();

                                    // An empty string from a loader means success. The profile
                                    // must load before the picture is requested, and a failure at
                                    // either step stops the login before MainActivity starts.
                                    var resultMessage = LoadMyProfileData();
                                    if (string.IsNullOrEmpty(resultMessage))
                                    {
                                        resultMessage = LoadEmployeeImage();
                                        if (string.IsNullOrEmpty(resultMessage))
                                        {
                                            var intent = new Intent(context, typeof(MainActivity));
                                            // NewTask lets StartActivity work when the context is
                                            // not an Activity. Here the activity is started from
                                            // the background thread.
                                            intent.AddFlags(ActivityFlags.NewTask);
                                            intent.AddFlags(ActivityFlags.MultipleTask);
                                            context.StartActivity(intent);
                                            // Returning true makes OnPostExecute skip the failure
                                            // toast.
                                            return true;
                                        }
                                        else
                                            return false;
                                    }
                                    else
                                        return false;
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch (Exception)
                {
                    // Network errors, invalid URIs and JSON parse errors all end as the same
                    // "Login Failed" toast.
                    return false;
                }
            }

            protected override void OnPostExecute(bool result)
            {
                // The dialog is dismissed on both outcomes. OnPostExecute runs on the UI thread,
                // so showing a Toast here is allowed.
                dialog.Dismiss();
                if (!result)
                {
                    Toast.MakeText(context, "Login Failed", ToastLength.Short).Show();
                }
            }
            /// <summary>
            /// Returns an empty string on success or a user-facing message otherwise. Callers test
            /// the result with IsNullOrEmpty. Every exception is turned into "Error Occured"
            /// instead of being thrown.
            /// </summary>
            public string LoadMyProfileData()
            {
                var resultMessage = string.Empty;
                try
                {
                    NetworkConnectivity network = new NetworkConnectivity();
                    MyDetails mydetails = new MyDetails();

                    if (network.isNetworkConnected)
                    {
                        using (var client = new HttpClient())
                        {
                            client.BaseAddress = new Uri(serviceUrl);
                            client.DefaultRequestHeaders.Accept.Clear();
                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            // Every authenticated service call sends the token and client
                            // identifier as these two custom headers, beside the JSON body that
                            // carries only the employee number.
                            client.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                            client.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);

                            //  HTTP POST
                            Uri url = new Uri(serviceUrl + "mydetails");


                            var mobileDevice = new RegisterMobileDevice();
                            mobileDevice.employeeNumber = employeeNumber;
                            var json = JsonConvert.SerializeObject(mobileDevice);
                            var content = new StringContent(json, Encoding.UTF8, "application/json");
                            // push the post content and url the poste response will hold the response
                            var postResponse = client.PostAsync(url, content).Result;

                            if (postResponse.IsSuccessStatusCode)
                            {
                                var content1 = postResponse.Content.ReadAsStringAsync().Result;
                                mydetails = JsonConvert.DeserializeObject<MyDetails>(content1);
                                // A body of the JSON literal null deserializes to null and
                                // produces "No data available". Because that message is not empty,
                                // LoginTask treats it as a failed login.
                                if (mydetails == null)
                                {
                                    resultMessage = "No data available";
                                }
                                else
                                {
                                    // Re-serializes the parsed object and stores it under
                                    // "MyProfileInfo". Only fields that MyDetails maps are kept.
                                    editor = pref.Edit();
                                    editor.PutString("MyProfileInfo", JsonConvert.SerializeObject(mydetails));
                                    editor.Commit();
                                }
                            }
                            else if (postResponse.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                            {
                                resultMessage = "Error occured while loading data, please try again.";
                            }
                            else if (postResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                resultMessage = "You are not authorized";
                            }
                            else
                            {
                                // Any other failure status, such as 404, gets the same message as
                                // a 500.
                                resultMessage = "Error occured while loading data, please try again.";
                            }
                        }
                    }
                    else
                    {
                        resultMessage = "Please check your network connectivity";
                    }
                    return resultMessage;
                }
                catch (System.Exception)
                {
                    resultMessage = "Error Occured";
                }
                return resultMessage;
            }
            /// <summary>
            /// Follows the same request pattern as the profile load, but stores OrganisationDetails
            /// under "EmployeeOrgInfo". Statuses other than 500 and 401 return an empty string, and
            /// exceptions reach the caller instead of becoming a message.
            /// </summary>
            public string LoadEmployeeDetails()
            {
                var resultMessage = string.Empty;
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(serviceUrl);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                        client.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);

                        //  HTTP POST
                        Uri url = new Uri(serviceUrl + "myOrganisationDetails");


                        var mobileDevice = new RegisterMobileDevice();
                        mobileDevice.employeeNumber = employeeNumber;
                        var json = JsonConvert.SerializeObject(mobileDevice);
                        var content = new StringContent(json, Encoding.UTF8, "application/json");
                        // push the post content and url the poste response will hold the response
                        var postResponse = client.PostAsync(url, content).Result;

                        if (postResponse.IsSuccessStatusCode)
                        {
                            var content1 = postResponse.Content.ReadAsStringAsync().Result;
                            var result = JsonConvert.DeserializeObject<OrganisationDetails>(content1);
                            if (result != null)
                            {
                                editor = pref.Edit();
                                editor.PutString("EmployeeOrgInfo", JsonConvert.SerializeObject(result));
                                editor.Commit();
                            }
                        }
                        else if (postResponse.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                        {
                            resultMessage = "Error occured while loading data, please try again.";
                        }
                        else if (postResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            resultMessage = "You are not authorized";
                        }
                    }
                    return resultMessage;
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }
            /// <summary>
            /// Fetches the picture, which arrives as a JSON-encoded string, and stores it under
            /// "EmployeeImage". An empty or null result leaves any earlier image in place and still
            /// returns an empty string. Exceptions are rethrown, and RunInBackground's catch turns
            /// them into a failed login.
            /// </summary>
            public string LoadEmployeeImage()
            {
                var resultMessage = string.Empty;
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(serviceUrl);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                        client.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);

                        //  HTTP POST
                        Uri url = new Uri(serviceUrl + "pictureBase64");
                        var mobileDevice = new RegisterMobileDevice();
                        mobileDevice.employeeNumber = employeeNumber;
                        var json = JsonConvert.SerializeObject(mobileDevice);
                        var content = new StringContent(json, Encoding.UTF8, "application/json");
                        // push the post content and url the poste response will hold the response
                        var postResponse = client.PostAsync(url, content).Result;

                        if (postResponse.IsSuccessStatusCode)
                        {
                            var content1 = postResponse.Content.ReadAsStringAsync().Result;
                            // The body must be a quoted JSON string. A bare unquoted value would
                            // fail to parse and throw.
                            var result = JsonConvert.DeserializeObject<String>(content1);
                            if (!string.IsNullOrEmpty(result))
                            {
                                editor = pref.Edit();
                                editor.PutString("EmployeeImage", result);
                                editor.Commit();
                            }
                        }
                        else if (postResponse.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                        {
                            resultMessage = "Error occured while loading data, please try again.";
                        }
                        else if (postResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            resultMessage = "You are not authorized";
                        }
                    }
                    return resultMessage;
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Sends the stored client identifier to request a PIN reset. It moves to OTPActivity only
        /// when the server agrees.
        /// </summary>
        public class ResetPin : AsyncTask<String, String, bool>
        {
            private Context context;
            private ProgressDialog dialog;
            private ISharedPreferences pref;
            ISharedPreferencesEditor editor;
            public static String prefName = "MyPref";
            public ResetPin(Context _context)
            {
                context = _context;
                dialog = new ProgressDialog(context);
                authUrl = context.Resources.GetString(Resource.String.AuthUri);
                appName = context.Resources.GetString(Resource.String.ApplicationName);
                pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
                // Unlike LoginTask, it does not read the identifier from preferences. It takes the
                // identifier from its Execute argument.
                editor = pref.Edit();
            }
            string authUrl = string.Empty;
            string appName = string.Empty;
            protected override void OnPreExecute()
            {
                dialog.SetMessage("Resetting PIN ...");
                dialog.Show();
            }

            protected override bool RunInBackground(params string[] @params)
            {
                string clientUniqueIdentifier = @params[0];
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(authUrl);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        //  HTTP POST
                        Uri url = new Uri(authUrl + "api/mobile/RequestToResetPIN");


                        RegisterMobileDevice mobileDevice = new RegisterMobileDevice();
                        mobileDevice.clientUniqueIdentifier = clientUniqueIdentifier;
                        var json = JsonConvert.SerializeObject(mobileDevice);
                        var content = new StringContent(json, Encoding.UTF8, "application/json");
                        // push the post content and url the poste response will hold the response
                        var postResponse = client.PostAsync(url, content).Result;

                        if (postResponse.IsSuccessStatusCode)
                        {
                            var content1 = postResponse.Content.ReadAsStringAsync().Result;
                            // The raw body is compared, not parsed as JSON, so only the exact text
                            // True succeeds. A quoted "True" or any added whitespace returns
                            // false.
                            if (content1 != null)
                            {
                                if (content1 == "True")
                                {
                                    var intent = new Intent(context, typeof(OTPActivity));
                                    intent.AddFlags(ActivityFlags.NewTask);
                                    intent.AddFlags(ActivityFlags.MultipleTask);
                                    // OTPActivity is then responsible for the OTP step, whose
                                    // verification uses the ValidateOTPToResetPIN path once a
                                    // UniqueId is stored.
                                    context.StartActivity(intent);
                                    return true;
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch (Exception)
                {
                    // As in LoginTask, any exception ends in the generic failure toast.
                    return false;
                }
            }

            protected override void OnPostExecute(bool result)
            {
                dialog.Dismiss();
                if (!result)
                {
                    Toast.MakeText(context, "PIN reset failed.", ToastLength.Short).Show();
                }
            }

        }
    }
}
