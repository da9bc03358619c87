/*
 * Connects a WebView page to the payroll service so the page can read employee details, list
 * payslip years, list payslips for a month range, download a payslip and move to other screens.
 * The constructor reads the cached employee number, name, token and client identifier from the
 * "MyPref" shared preferences. Each lookup method POSTs a JSON body to an endpoint under the
 * ServiceUri resource and hands the reply back to the page as a JSON string. Failures are reported
 * by toast and answered with an empty object or an empty array, never with an error, so page
 * script can always parse the result. The download is handed to the nested DownloadTask, which
 * fetches the file off the UI thread, saves it in the public Downloads folder and opens it through
 * an app chooser.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using ESS_Mobile.Models;
using Java.Interop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace ESS_Mobile.JavaScriptInterfaces
{
    /// <summary>
    /// Instances are registered with a WebView so the [JavascriptInterface]/[Export] methods are
    /// callable from page script. Credentials are read only in the constructor, so a token saved
    /// later is seen only by a new instance.
    /// </summary>
    public class PaySlipJavaAcriptInterface : Java.Lang.Object
    {
        /// <summary>
        /// Static, so one lock is shared by every instance of this class. It makes the years,
        /// payslip-list and download-start calls run one at a time, which keeps overlapping calls
        /// from showing and hiding the shared dialog out of order.
        /// </summary>
        private static Object collisionLock = new Object();
        Context context;
        /// <summary>
        /// One progress dialog per instance, reused by the years and payslip-list methods; every
        /// return path in those two methods hides it again.
        /// </summary>
        ProgressDialog dialog;
        public static string prefName = "MyPref";
        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        string employeeNumber = string.Empty;
        string employeeName = string.Empty;
        string serviceUrl = string.Empty;
        string clientUniqueIdentifier = string.Empty;
        string token = string.Empty;
        /// <summary>
        /// Missing preference keys become empty strings, and those empty values are then sent
        /// unchanged in headers and request bodies.
        /// </summary>
        public PaySlipJavaAcriptInterface(Context _context)
        {
            context = _context;
            dialog = new ProgressDialog(context);
            pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            employeeNumber = pref.GetString("empnum", "");
            employeeName = pref.GetString("empname", "");
            token = pref.GetString("Token", "");
            clientUniqueIdentifier = pref.GetString("UniqueId", "");
            serviceUrl = context.Resources.GetString(Resource.String.ServiceUri);
        }
        /// <summary>
        /// Get employee personal info
        /// </summary>
        /// <returns></returns>
        [JavascriptInterface]
        [Export]
        public string GetEmployeeInfo()
        {
            try
            {
                // A new HttpClient is created per call. AUTH_TOKEN and CLIENT_IDENTIFIER carry the
                // cached credentials; a 401 reply is shown to the user as not authorized.
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(serviceUrl);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    httpClient.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                    httpClient.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);

                    // The endpoint is built by string concatenation, so the ServiceUri resource
                    // must end with a slash. Because requestUri is absolute, PostAsync ignores the
                    // BaseAddress set above.
                    Uri requestUri = new Uri(serviceUrl + "myOrganisationDetails");
                    // RegisterMobileDevice doubles as the request body; here only employeeNumber
                    // is filled.
                    RegisterMobileDevice mobileDevice = new RegisterMobileDevice();
                    mobileDevice.employeeNumber = employeeNumber;
                    var jsonSerializedModel = JsonConvert.SerializeObject(mobileDevice);
                    HttpContent content = new StringContent(jsonSerializedModel, Encoding.UTF8, "application/json");

                    // .Result blocks until the reply arrives. WebView bridge calls run on a
                    // background thread, and page script waits synchronously for the returned
                    // string.
                    HttpResponseMessage httpResponseMessage = httpClient.PostAsync(requestUri, content).Result;
                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        string det = httpResponseMessage.Content.ReadAsStringAsync().Result;

                        OrganisationDetails orgdetails = JsonConvert.DeserializeObject<OrganisationDetails>(det);
                        if (orgdetails != null)
                        {
                            // Name and photo are overwritten from local data: the name read at
                            // construction and the base64 image stored under EmployeeImage, which
                            // is an empty string if it was never saved.
                            orgdetails.EmployeeName = employeeName;
                            orgdetails.Base64String = pref.GetString("EmployeeImage", "");
                            return JsonConvert.SerializeObject(orgdetails);
                        }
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
            catch (Exception)
            {
                return JsonConvert.SerializeObject(new OrganisationDetails());
            }
            return JsonConvert.SerializeObject(new OrganisationDetails());
        }
        /// <summary>
        /// Getting list of years based on employee's first joining date
        /// </summary>
        /// <returns></returns>
        [JavascriptInterface]
        [Export]
        public string GetFinancialYearsBasedonEmployee()
        {
            // The lock is taken before the dialog is shown, so a second call waits until the first
            // has returned completely.
            lock (collisionLock)
            {
                dialog.SetMessage("Loading..");
                dialog.Show();
                // Connectivity is checked before any request; when offline, no request is made and
                // the page gets an empty array.
                NetworkConnectivity nc = new NetworkConnectivity();
                if (nc.isNetworkConnected)
                {
                    try
                    {
                        using (var httpClient = new HttpClient())
                        {
                            Dictionary<string, string> dicYears = new Dictionary<string, string>();
                            httpClient.BaseAddress = new Uri(serviceUrl);
                            httpClient.DefaultRequestHeaders.Accept.Clear();
                            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            httpClient.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                            httpClient.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);
                            Uri requestUri = new Uri(serviceUrl + "payslipyearlist");

                            RegisterMobileDevice mobileDevice = new RegisterMobileDevice();
                            mobileDevice.employeeNumber = employeeNumber;
                            var jsonSerializedModel = JsonConvert.SerializeObject(mobileDevice);
                            HttpContent content = new StringContent(jsonSerializedModel, Encoding.UTF8, "application/json");

                            HttpResponseMessage httpResponseMessage = httpClient.PostAsync(requestUri, content).Result;
                            if (httpResponseMessage.IsSuccessStatusCode)
                            {
                                string det = httpResponseMessage.Content.ReadAsStringAsync().Result;
                                // The reply is expected to be a JSON object of string pairs. A
                                // body of null deserializes to null and is handled the same way as
                                // an empty object.
                                dicYears = JsonConvert.DeserializeObject<Dictionary<string, string>>(det);
                                if (dicYears == null || dicYears.Count == 0)
                                {
                                    Android.Widget.Toast.MakeText(context, "No data available, please contact your HR.", Android.Widget.ToastLength.Short).Show();
                                }
                                else
                                {
                                    // Each entry is flipped: the server's key becomes Value and
                                    // its value becomes Key, so an entry "a":"b" becomes an item
                                    // with Key "b" and Value "a". Values that repeat simply give
                                    // repeated Keys in the list.
                                    List<KeyValuePair> lstkeyValue = new List<KeyValuePair>();
                                    foreach (KeyValuePair<string, string> item in dicYears)
                                    {
                                        KeyValuePair keyValue = new KeyValuePair();
                                        keyValue.Value = item.Key;
                                        keyValue.Key = item.Value;
                                        lstkeyValue.Add(keyValue);
                                    }
                                    dialog.Hide();
                                    return JsonConvert.SerializeObject(lstkeyValue);
                                }
                                // Reached only for a null or empty reply, after the no-data toast
                                // has been shown.
                                dialog.Hide();
                                return JsonConvert.SerializeObject(new List<KeyValuePair>());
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
                        // Reached after a 500, a 401 or any other unsuccessful status; the method
                        // then returns an empty array.
                        dialog.Hide();
                    }
                    catch (Exception ex)
                    {
                        dialog.Hide();
                        // The toast shows the full exception text, including its stack trace.
                        Android.Widget.Toast.MakeText(context, ex.ToString(), Android.Widget.ToastLength.Short).Show();
                        return JsonConvert.SerializeObject(new List<KeyValuePair>());
                    }
                    return JsonConvert.SerializeObject(new List<KeyValuePair>());
                }
                else
                {
                    dialog.Hide();
                    Android.Widget.Toast.MakeText(context, "Please check your network connectivity", Android.Widget.ToastLength.Short).Show();
                    return JsonConvert.SerializeObject(new List<KeyValuePair>());
                }
            }
        }
        /// <summary>
        /// Getting list of paysips based on  start month year and end month year
        /// </summary>
        /// <param name="startYYMM"></param>
        /// <param name="endYYMM"></param>
        /// <returns></returns>
        [JavascriptInterface]
        [Export]
        public string GetPaySlipsBasedonYear(string startYYMM, string endYYMM)
        {
            // The flow matches GetFinancialYearsBasedonEmployee, except that startYYMM and endYYMM
            // are added to the body unchanged. Their format is whatever the paysliplist endpoint
            // accepts.
            lock (collisionLock)
            {
                dialog.SetMessage("Loading..");
                dialog.Show();
                try
                {
                    NetworkConnectivity nc = new NetworkConnectivity();
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    if (nc.isNetworkConnected)
                    {
                        using (HttpClient httpClient = new HttpClient())
                        {
                            httpClient.BaseAddress = new Uri(serviceUrl);
                            httpClient.DefaultRequestHeaders.Accept.Clear();
                            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            httpClient.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                            httpClient.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);
                            Uri requestUri = new Uri(serviceUrl + "paysliplist");
                            RegisterMobileDevice mobileDevice = new RegisterMobileDevice();
                            mobileDevice.employeeNumber = employeeNumber;
                            mobileDevice.startYYMM = startYYMM;
                            mobileDevice.endYYMM = endYYMM;
                            var jsonSerializedModel = JsonConvert.SerializeObject(mobileDevice);
                            HttpContent content = new StringContent(jsonSerializedModel, Encoding.UTF8, "application/json");

                            HttpResponseMessage httpResponseMessage = httpClient.PostAsync(requestUri, content).Result;
                            if (httpResponseMessage.IsSuccessStatusCode)
                            {
                                string det = httpResponseMessage.Content.ReadAsStringAsync().Result;
                                dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(det);
                                if (dic == null || dic.Count == 0)
                                {
                                    Android.Widget.Toast.MakeText(context, "No data available for the selected year, please contact your HR.", Android.Widget.ToastLength.Short).Show();
                                }
                                else
                                {
                                    // The same key/value flip as in
                                    // GetFinancialYearsBasedonEmployee: the server's key goes to
                                    // Value and its value to Key.
                                    List<KeyValuePair> lstkeyValue = new List<KeyValuePair>();
                                    foreach (KeyValuePair<string, string> item in dic)
                                    {
                                        KeyValuePair keyValue = new KeyValuePair();
                                        keyValue.Value = item.Key;
                                        keyValue.Key = item.Value;
                                        lstkeyValue.Add(keyValue);
                                    }
                                    dialog.Hide();
                                    return JsonConvert.SerializeObject(lstkeyValue);
                                }
                                dialog.Hide();
                                return JsonConvert.SerializeObject(new List<KeyValuePair>());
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
                        dialog.Hide();
                        Android.Widget.Toast.MakeText(context, "Please check your network connectivity", Android.Widget.ToastLength.Short).Show();
                        return JsonConvert.SerializeObject(new List<KeyValuePair>());
                    }
                }
                catch (Exception ex)
                {
                    dialog.Hide();
                    Android.Widget.Toast.MakeText(context, ex.ToString(), Android.Widget.ToastLength.Short).Show();
                    return JsonConvert.SerializeObject(new List<KeyValuePair>());
                }
                // Reached after a 500, a 401 or any other unsuccessful status.
                dialog.Hide();
                return JsonConvert.SerializeObject(new List<KeyValuePair>());
            }
        }
        /// <summary>
        /// Downloading paysip based on yymm
        /// </summary>
        /// <param name="YYMM"></param>
        [JavascriptInterface]
        [Export]
        public void DownloadPaySlip(string YYMM)
        {
            // The lock covers only creating and starting the task. Execute returns immediately, so
            // the download itself runs after the lock has been released.
            lock (collisionLock)
            {
                try
                {
                    DownloadTask task = new DownloadTask(context);
                    // RunInBackground reads these arguments by position: employee number, then
                    // YYMM, then a third value that is overwritten by the Content-Disposition file
                    // name when the request succeeds.
                    task.Execute(employeeNumber, YYMM, "YYMM");
                }
                catch (Exception ex)
                {
                    Android.Widget.Toast.MakeText(context, ex.ToString(), Android.Widget.ToastLength.Short).Show();
                }
            }
        }
        /// <summary>
        /// An AsyncTask: OnPreExecute and OnPostExecute run on the UI thread around
        /// RunInBackground, which runs on a worker thread. RunInBackground returns true only after
        /// the file is written and the viewer chooser has been started.
        /// </summary>
        public class DownloadTask : AsyncTask<string, string, bool>
        {
            Context context;
            ProgressDialog dialog;
            public static string prefName = "MyPref";
            ISharedPreferences pref;
            ISharedPreferencesEditor editor;
            string serviceUrl = string.Empty;
            string clientUniqueIdentifier = string.Empty;
            string token = string.Empty;
            string employeeNumber = string.Empty;
            /// <summary>
            /// Reloads the URL and credentials itself; its employeeNumber field is shadowed in
            /// RunInBackground by the value passed in params.
            /// </summary>
            public DownloadTask(Context _context)
            {
                context = _context;
                serviceUrl = context.Resources.GetString(Resource.String.ServiceUri);
                dialog = new ProgressDialog(context);
                pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
                editor = pref.Edit();
                employeeNumber = pref.GetString("empnum", "");
                token = pref.GetString("Token", "");
                clientUniqueIdentifier = pref.GetString("UniqueId", "");
            }
            /// <summary>
            /// Show progress dialog before executing the task
            /// </summary>
            protected override void OnPreExecute()
            {
                dialog.SetMessage("Your file is downloading ...");
                dialog.Show();
            }
            /// <summary>
            /// Download task
            /// </summary>
            /// <param name="params"></param>
            /// <returns></returns>
            protected override bool RunInBackground(params string[] @params)
            {
                try
                {
                    using (HttpClient httpClient = new HttpClient())
                    {
                        string fileContentBase64 = string.Empty;
                        httpClient.BaseAddress = new Uri(serviceUrl);
                        httpClient.DefaultRequestHeaders.Accept.Clear();
                        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        httpClient.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                        httpClient.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);
                        Uri requestUri = new Uri(serviceUrl + "payslip");
                        // Fewer than three arguments throw here, and the catch below turns that
                        // into a false result.
                        string YYMM = @params[1];
                        string employeeNumber = @params[0];
                        string fileName = @params[2];
                        RegisterMobileDevice mobileDevice = new RegisterMobileDevice();
                        mobileDevice.employeeNumber = employeeNumber;
                        mobileDevice.YYMM = YYMM;
                        var jsonSerializedModel = JsonConvert.SerializeObject(mobileDevice);
                        HttpContent content = new StringContent(jsonSerializedModel, Encoding.UTF8, "application/json");

                        HttpResponseMessage httpResponseMessage = httpClient.PostAsync(requestUri, content).Result;
                        if (httpResponseMessage.IsSuccessStatusCode)
                        {
                            // The server's Content-Disposition name decides the saved file name
                            // and, through its extension, the MIME type. A reply without that
                            // header throws here, and the task returns false.
                            fileName = httpResponseMessage.Content.Headers.ContentDisposition.FileName;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                httpResponseMessage.Content.CopyToAsync(ms).Wait();
                                fileContentBase64 = Convert.ToBase64String(ms.ToArray());
                            }
                            // The target is the public Downloads folder at the root of external
                            // storage.
                            String extStorageDirectory = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                            extStorageDirectory = System.IO.Path.Combine(extStorageDirectory, Android.OS.Environment.DirectoryDownloads);

                            string downloadsDirectory = System.IO.Path.GetFullPath(extStorageDirectory);
                            // GetFileName drops any directory part of the server name, so
                            // "a/../b.pdf" becomes "b.pdf". A bare ".." resolves to the parent
                            // folder and fails the check below, so nothing is written and the task
                            // returns false.
                            string filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(downloadsDirectory, System.IO.Path.GetFileName(fileName)));
                            if (!string.Equals(System.IO.Path.GetDirectoryName(filePath), downloadsDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.Ordinal))
                            {
                                return false;
                            }

                            // An existing file with the same name is reused. FileOutputStream
                            // opened without append truncates it, so the new content replaces the
                            // old.
                            Java.IO.File file = new Java.IO.File(filePath);
                            if (!file.Exists())
                            {
                                file.CreateNewFile();
                            }
                            Java.IO.FileOutputStream stream = new Java.IO.FileOutputStream(filePath);
                            byte[] data = Convert.FromBase64String(fileContentBase64);
                            stream.Write(data);
                            stream.Flush();
                            stream.Close();
                            var intent = new Intent(Intent.ActionView);
                            // The authority must match a FileProvider declared in the app
                            // manifest; otherwise GetUriForFile throws and the catch returns
                            // false.
                            Android.Net.Uri uri = Android.Support.V4.Content.FileProvider.GetUriForFile(context,
                               "com.example.payslipviewer.provider", file);
                            // The MIME type is looked up from the extension, so report.pdf gives
                            // application/pdf; an unknown extension yields null.
                            var mimeType = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Android.Webkit.MimeTypeMap.GetFileExtensionFromUrl(filePath));
                            intent.SetDataAndType(uri, mimeType);
                            intent.AddFlags(ActivityFlags.NewTask);
                            intent.AddFlags(ActivityFlags.MultipleTask);
                            // Grants the chosen viewer app read access to the content URI.
                            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                            var showDoc = Intent.CreateChooser(intent, "Open With");
                            context.StartActivity(showDoc);
                            return true;
                        }
                        else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                        {
                            ((Activity)context).RunOnUiThread(() => Android.Widget.Toast.MakeText(context, "Error occured while loading data, please try again.", Android.Widget.ToastLength.Short).Show());
                        }
                        else if (httpResponseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            ((Activity)context).RunOnUiThread(() => Android.Widget.Toast.MakeText(context, "You are not authorized", Android.Widget.ToastLength.Short).Show());
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
                // Reached after a 500, a 401 or any other unsuccessful status. The 500 and 401
                // toasts above go through RunOnUiThread because this code runs on a worker thread,
                // and that cast requires the context to be an Activity.
                return false;
            }
            /// <summary>
            /// Post operation after download
            /// </summary>
            /// <param name="result"></param>
            protected override void OnPostExecute(bool result)
            {
                // An AsyncTask runs only once, so the dialog is dismissed rather than hidden. Only
                // success gets a toast here.
                dialog.Dismiss();
                if (result == true)
                Android.Widget.Toast.MakeText(context, "Download completed.", Android.Widget.ToastLength.Short).Show();
            }
        }
        /// <summary>
        /// Logout functionality
        /// </summary>
        [JavascriptInterface]
        [Export]
        public void Logout()
        {
            // NewTask is needed to start an activity from a context that may not be an Activity;
            // together with MultipleTask, each call may open a separate task.
            Intent intent = new Intent(context, typeof(LoginActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.MultipleTask);
            context.StartActivity(intent);
        }
        [JavascriptInterface]
        [Export]
        public void GotoDashboard()
        {
            // Same flags and behaviour as Logout, but the target is MainActivity.
            Intent intent = new Intent(context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.MultipleTask);
            context.StartActivity(intent);
        }
    }
}
