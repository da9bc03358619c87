/*
 * Connects a WebView OTP page to device registration and to OTP checks for PIN reset.
 * OTPVerification passes the employee number, OTP and user agent to OTPVerifyTask. That task picks
 * its endpoint by whether a "UniqueId" is already stored: with one it validates a PIN-reset OTP,
 * and without one it registers the device and stores the identifier from the reply. On any success
 * status it opens PinGenActivity. ResendOTP runs DeviceRegistration, which requests registration
 * again and, on a "True" result, stores the employee number and name that later screens read.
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
    /// Exposed to page JavaScript. Its fields are read once at construction from the "MyPref"
    /// preferences and app resources.
    /// </summary>
    public class OTPVerificationJavaScriptInterface : Java.Lang.Object
    {
        public static String prefName = "MyPref";
        private Context context;
        private ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        string employeeNumber = string.Empty;
        string employeeName = string.Empty;
        string serviceUrl = string.Empty;
        string appName = string.Empty;
        string authUrl = string.Empty;

        public OTPVerificationJavaScriptInterface(Context _context, string _employeeNumber)
        {
            context = _context;
            pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            // Comes from the caller. Only the name is read from preferences, under "empname".
            employeeNumber = _employeeNumber;
            employeeName = pref.GetString("empname", "");
            serviceUrl = context.Resources.GetString(Resource.String.ServiceUri);
            appName = context.Resources.GetString(Resource.String.ApplicationName);
            authUrl = context.Resources.GetString(Resource.String.AuthUri);

        }
        static Object collisionLock = new Object();
        [JavascriptInterface]
        [Export]
        public string GetEmployeeInfo()
        {
            // For a stored name "A" and number "7" this returns "A(7)".
            return employeeName + "(" + employeeNumber + ")";
        }
        [JavascriptInterface]
        [Export]
        public void OTPVerification(string otp, string userAgent)
        {
            // Generate a json string to post to the server with employee number and otp
            OTPVerifyTask task = new OTPVerifyTask(context);
            // Execute passes employee number, OTP and user agent in this order, and
            // RunInBackground reads them by index 0, 1 and 2.
            task.Execute(employeeNumber, otp, userAgent);
        }
        [JavascriptInterface]
        [Export]
        void ResendOTP()
        {
            // Generate a json string to post to the server with employee number
            DeviceRegistration task = new DeviceRegistration(context);
            // Resending an OTP reuses the registration request, which sends only the employee
            // number and a fixed app name.
            task.Execute(employeeNumber);
        }


        /// <summary>
        /// Verifies an OTP for either first registration or PIN reset. The branch is chosen at run
        /// time from the stored "UniqueId" rather than from its arguments.
        /// </summary>
        public class OTPVerifyTask : AsyncTask<String, String, bool>
        {
            private Context context;
            private ProgressDialog dialog;
            private ISharedPreferences pref;
            ISharedPreferencesEditor editor;
            public static String prefName = "MyPref";
            public OTPVerifyTask(Context _context)
            {
                context = _context;
                dialog = new ProgressDialog(context);
                authUrl = context.Resources.GetString(Resource.String.AuthUri);
                appName = context.Resources.GetString(Resource.String.ApplicationName);
                pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
                editor = pref.Edit();
            }
            string authUrl = string.Empty;
            string appName = string.Empty;
            protected override void OnPreExecute()
            {
                dialog.SetMessage("Verifying OTP ...");
                dialog.Show();
            }

            protected override bool RunInBackground(params string[] @params)
            {
                string empNumber = @params[0];
                string otp = @params[1];
                string useragent = @params[2];

                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(authUrl);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        RegisterMobileDevice mobileDevice = new RegisterMobileDevice();


                        //  HTTP POST
                        Uri url = new Uri(authUrl + "api/mobile/RegisterDevice");

                        // An empty or missing "UniqueId" means the device is not registered yet,
                        // so the registration body with employee number, app name, OTP and user
                        // agent is sent. A stored identifier switches to PIN-reset validation and
                        // sends only the identifier and OTP.
                        var requestFor = pref.GetString("UniqueId", "");

                        if (!string.IsNullOrEmpty(requestFor))
                        {
                            url = new Uri(authUrl + "api/mobile/ValidateOTPToResetPIN");
                            mobileDevice.clientUniqueIdentifier = requestFor;
                            mobileDevice.otp = otp;
                        }
                        else
                        {
                            mobileDevice.employeeNumber = empNumber;
                            mobileDevice.appName = appName;
                            mobileDevice.otp = otp;
                            mobileDevice.userAgent = useragent;
                        }
                        var json = JsonConvert.SerializeObject(mobileDevice);
                        var content = new StringContent(json, Encoding.UTF8, "application/json");
                        // push the post content and url the poste response will hold the response
                        var postResponse = client.PostAsync(url, content).Result;

                        if (postResponse.IsSuccessStatusCode)
                        {
                            var content1 = postResponse.Content.ReadAsStringAsync().Result;
                            // Any body other than the exact text "True" is parsed as a
                            // RegisterMobileDevice, and its identifier is stored. A body of null
                            // parses to null, so reading the identifier throws, which ends in the
                            // failure toast. A "True" reply leaves the existing identifier
                            // unchanged.
                            if (content1 == null || content1 != "True")
                            {
                                mobileDevice = JsonConvert.DeserializeObject<RegisterMobileDevice>(content1);
                                editor.PutString("UniqueId", mobileDevice.clientUniqueIdentifier);
                                editor.Commit();
                            }

                            // Reached for every success status in either branch, so PinGenActivity
                            // opens whether the reply was "True" or an identifier.
                            var intent = new Intent(context, typeof(PinGenActivity));
                            intent.AddFlags(ActivityFlags.NewTask);
                            intent.AddFlags(ActivityFlags.MultipleTask);
                            context.StartActivity(intent);
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch (Exception)
                {
                    // Network, URI and JSON errors all end as the "OTP Verification Failed" toast.
                    return false;
                }
            }

            protected override void OnPostExecute(bool result)
            {
                dialog.Dismiss();
                if (!result)
                {
                    Toast.MakeText(context, "OTP Verification Failed", ToastLength.Short).Show();
                }
            }

        }

        /// <summary>
        /// Requests device registration for an employee number. On success it caches the employee
        /// number and name that LoginTask and the interfaces read later.
        /// </summary>
        public class DeviceRegistration : AsyncTask<String, String, bool>
        {
            private Context context;
            private ProgressDialog dialog;
            private ISharedPreferences pref;
            ISharedPreferencesEditor editor;
            public static String prefName = "MyPref";
            public DeviceRegistration(Context _context)
            {
                context = _context;
                dialog = new ProgressDialog(context);
                authUrl = context.Resources.GetString(Resource.String.AuthUri);
                pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
                editor = pref.Edit();
            }
            string authUrl = string.Empty;
            protected override void OnPreExecute()
            {
                dialog.SetMessage("Please wait, your mobile is registering ...");
                dialog.Show();
            }

            protected override bool RunInBackground(params string[] @params)
            {
                string employeeNumber = @params[0];
                RegisterMobileDevice mobileDevice = new RegisterMobileDevice();
                mobileDevice.employeeNumber = employeeNumber;
                // The app name is fixed here, while OTPVerifyTask sends the ApplicationName
                // resource.
                mobileDevice.appName = "ESS";
                var json = JsonConvert.SerializeObject(mobileDevice);
                try
                {


                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri(authUrl);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        //  HTTP POST
                        Uri url = new Uri(authUrl + "api/mobile/RequestDeviceRegistration");

                        var content = new StringContent(json, Encoding.UTF8, "application/json");
                        // push the post content and url the poste response will hold the response
                        var postResponse = client.PostAsync(url, content).Result;

                        if (postResponse.IsSuccessStatusCode)
                        {
                            var content1 = postResponse.Content.ReadAsStringAsync().Result;
                            mobileDevice = JsonConvert.DeserializeObject<RegisterMobileDevice>(content1);
                            // A null parse result and a result other than "True" both end with
                            // false and the failure toast.
                            if (mobileDevice != null)
                            {
                                if (mobileDevice.result == "True")
                                {
                                    // Stored under "empnum" and "empname", the keys read by
                                    // LoginTask and by both interfaces' GetEmployeeInfo.
                                    editor.PutString("empnum", employeeNumber);
                                    editor.PutString("empname", mobileDevice.employeeName);
                                    editor.Commit();
                                    return true;
                                }
                                else
                                    return false;
                            }
                        }
                    }
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            protected override void OnPostExecute(bool result)
            {
                dialog.Dismiss();
                if (!result)
                {
                    Toast.MakeText(context, "Mobile Registration Failed, please try again.", ToastLength.Short).Show();
                }
            }

        }

    }
}
