/*
 * Lets the profile web page load the employee's personal details and leave for the dashboard or
 * login screen. GetPersonalProfile returns the JSON cached under MyProfileInfo unless the page
 * asks for a server sync. Otherwise it POSTs the employee number to the mydetails endpoint with
 * the stored token and client identifier, caches a successful reply and returns it. Failure paths
 * return an empty MyDetails as JSON, so the page always receives an object, and most of them also
 * show a toast. Calls are serialized by a static lock shared by all instances.
 */
using Android.App;
using Android.Content;
using Android.OS;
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
    public class ProfileJavaScriptInterface : Java.Lang.Object
    {
        private static Object collisionLock = new Object();
        Context context;
        public static string prefName = "MyPref";
        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        string employeeNumber = string.Empty;
        string serviceUrl = string.Empty;
        string clientUniqueIdentifier = string.Empty;
        string token = string.Empty;
        string employeeName = string.Empty;
        /// <summary>
        /// Credentials are read only here, so a token saved later is seen only by a new instance.
        /// </summary>
        public ProfileJavaScriptInterface(Context _context)
        {
            context = _context;
            pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            employeeNumber = pref.GetString("empnum", "");
            employeeName = pref.GetString("empname", "");
            token = pref.GetString("Token", "");
            clientUniqueIdentifier = pref.GetString("UniqueId", "");
            serviceUrl = context.Resources.GetString(Resource.String.ServiceUri);
        }
        /// <summary>
        /// Getting user  info
        /// </summary>
        /// <returns></returns>
        [JavascriptInterface]
        [Export]
        public string GetPersonalProfile(bool isSyncfromServer)
        {
            // A static lock, so concurrent calls from any instance of this class run one at a
            // time.
            lock (collisionLock)
            {
                try
                {
                    NetworkConnectivity nc = new NetworkConnectivity();
                    MyDetails myDetails = new MyDetails();
                    // The cache is checked before connectivity, so a cached profile is returned
                    // even when offline. With isSyncfromServer true the cache is bypassed, and
                    // offline that returns an empty object even if a cache exists.
                    string profileInfo = pref.GetString("MyProfileInfo", "");
                    if (!string.IsNullOrEmpty(profileInfo) && !isSyncfromServer)
                    {
                        return profileInfo;
                    }
                    if (nc.isNetworkConnected)
                    {
                        using (HttpClient httpClient = new HttpClient())
                        {
                            httpClient.BaseAddress = new Uri(serviceUrl);
                            httpClient.DefaultRequestHeaders.Accept.Clear();
                            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            httpClient.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                            httpClient.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);
                            Uri requestUri = new Uri(serviceUrl + "mydetails");
                            RegisterMobileDevice mobileDevice = new RegisterMobileDevice();
                            mobileDevice.employeeNumber = employeeNumber;
                            var jsonSerializedModel = JsonConvert.SerializeObject(mobileDevice);
                            HttpContent content = new StringContent(jsonSerializedModel, Encoding.UTF8, "application/json");

                            HttpResponseMessage httpResponseMessage = httpClient.PostAsync(requestUri, content).Result;
                            if (httpResponseMessage.IsSuccessStatusCode)
                            {
                                string det = httpResponseMessage.Content.ReadAsStringAsync().Result;
                                // An empty or whitespace body returns an empty object with its own
                                // toast, before deserializing is attempted.
                                if (string.IsNullOrWhiteSpace(det))
                                {
                                    Android.Widget.Toast.MakeText(context, "There is No Data", Android.Widget.ToastLength.Short).Show();
                                    return JsonConvert.SerializeObject(new MyDetails());
                                }
                                myDetails = JsonConvert.DeserializeObject<MyDetails>(det);
                                if (myDetails == null)
                                {
                                    Android.Widget.Toast.MakeText(context, "No data available", Android.Widget.ToastLength.Short).Show();
                                }
                                else
                                {
                                    // A fresh editor is taken. The re-serialized object is cached
                                    // rather than the raw reply, so any fields MyDetails does not
                                    // map are dropped from the cache.
                                    editor = pref.Edit();
                                    editor.PutString("MyProfileInfo", JsonConvert.SerializeObject(myDetails));
                                    // Commit writes synchronously, so the next call without a sync
                                    // request finds this cache.
                                    editor.Commit();
                                    return JsonConvert.SerializeObject(myDetails);
                                }
                                // Reached only when the body deserialized to null, after the
                                // no-data toast.
                                return JsonConvert.SerializeObject(new MyDetails());
                            }
                            else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                            {
                                Android.Widget.Toast.MakeText(context, "Error occured while loading data, please try again.", Android.Widget.ToastLength.Short).Show();
                            }
                            else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                Android.Widget.Toast.MakeText(context, "You are not authorized", Android.Widget.ToastLength.Short).Show();
                            }
                        }
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(context, "Please check your network connectivity", Android.Widget.ToastLength.Short).Show();
                        return JsonConvert.SerializeObject(new MyDetails());
                    }
                }
                catch (Exception ex)
                {
                    Android.Widget.Toast.MakeText(context, ex.ToString(), Android.Widget.ToastLength.Short).Show();
                    return JsonConvert.SerializeObject(new MyDetails());
                }
                // Reached after a 500, a 401 or any other unsuccessful status; codes other than
                // 500 and 401 show no toast.
                return JsonConvert.SerializeObject(new MyDetails());
            }
        }
        /// <summary>
        /// On back to main activity
        /// </summary>
        [JavascriptInterface]
        [Export]
        public void GotoMainActivity()
        {
            // NewTask allows starting the activity from a context that may not be an Activity;
            // with MultipleTask, each call may open a separate task.
            Intent intent = new Intent(context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.MultipleTask);
            context.StartActivity(intent);
        }
        /// <summary>
        /// Logout functionality
        /// </summary>
        [JavascriptInterface]
        [Export]
        public void Logout()
        {
            // Same flags as GotoMainActivity; it starts LoginActivity and does not change the
            // stored preferences.
            Intent intent = new Intent(context, typeof(LoginActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.MultipleTask);
            context.StartActivity(intent);
        }
    }
}
