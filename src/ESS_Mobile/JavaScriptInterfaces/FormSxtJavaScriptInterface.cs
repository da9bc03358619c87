/*
 * Gives JavaScript in an Android WebView a set of methods for loading the signed-in employee's
 * details, year list and file names, and for downloading a file. Each instance reads the employee
 * number, token and client identifier from the private "MyPref" preferences once, at construction.
 * Each request posts that employee number as JSON to an endpoint appended to the ServiceUri string
 * resource. The lookup methods block on the HTTP call and hand back a JSON string, or an empty
 * value with a toast on failure. The three lookups after GetEmployeeInfo share one static lock and
 * one progress dialog. DownloadForm16 passes the work to the nested DownloadTask, which saves the
 * file under Downloads and opens a chooser.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using ESS_Mobile.Models;
using Java.Interop;
using Java.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Android.Support.V4.Content;
using System.Linq;

namespace ESS_Mobile.JavaScriptInterfaces
{
    /// <summary>
    /// Derives from Java.Lang.Object so an instance can be handed to a WebView as a JavaScript
    /// interface; only members marked with both JavascriptInterface and Export are callable from
    /// the page.
    /// </summary>
    public class FormSxtJavaScriptInterface : Java.Lang.Object
    {
        Android.Content.Context context;
        ProgressDialog dialog;
        /// <summary>
        /// Name of the preferences file read here and by DownloadTask; the keys empnum, empname,
        /// Token and UniqueId must already be stored under it, and a missing key loads as an empty
        /// string.
        /// </summary>
        public static string prefName = "MyPref";
        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        /// <summary>
        /// These values are copied once in the constructor, so a token saved to preferences after
        /// this object exists is not seen until a new instance is created.
        /// </summary>
        private string employeeNumber = string.Empty;
        string employeeName = string.Empty;
        private string clientUniqueIdentifier = string.Empty;
        private string token = string.Empty;
        string serviceUrl = string.Empty;

        /// <summary>
        /// Static, so every instance shares one lock: only one locked bridge method runs at a time,
        /// and a second JavaScript call waits until the first returns.
        /// </summary>
        static readonly object collisionLock = new object();

        public FormSxtJavaScriptInterface(Context _context)
        {
            context = _context;
            // One dialog is created here and reused by every locked method; each return path hides
            // it itself, so a new return path must also call Hide or the spinner stays up.
            dialog = new ProgressDialog(context);
            pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();
            employeeNumber = pref.GetString("empnum", "");
            employeeName = pref.GetString("empname", "");
            token = pref.GetString("Token", "");
            clientUniqueIdentifier = pref.GetString("UniqueId", "");
            // Endpoint names are appended to this string by plain concatenation, so it needs a
            // trailing slash; a base ending in /api/ plus myOrganisationDetails gives
            // /api/myOrganisationDetails.
            serviceUrl = context.Resources.GetString(Resource.String.ServiceUri);
        }

        /// <summary>
        /// Returns the employee's organisation details as JSON, with the locally stored name and
        /// image string filled in. Unlike the other lookups it takes no lock, shows no dialog and
        /// skips the network check. Every other outcome returns a serialized default
        /// OrganisationDetails, so the page always receives a parseable object. That covers
        /// exceptions, a null body and statuses such as 404.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export]
        public string GetEmployeeInfo()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(serviceUrl);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The same two custom headers are sent by every request in this file,
                    // including the one in DownloadTask.
                    client.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                    client.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);
                    Uri requestUri = new Uri(serviceUrl + "myOrganisationDetails");

                    // RegisterMobileDevice is used only as the request body; here only
                    // employeeNumber is set, and its other properties keep their default values in
                    // the JSON.
                    RegisterMobileDevice sendData = new RegisterMobileDevice();
                    sendData.employeeNumber = employeeNumber;
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(sendData);
                    HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                    // Result blocks the calling thread until the POST completes; a transport
                    // failure surfaces as an AggregateException and lands in the catch below.
                    HttpResponseMessage response = client.PostAsync(requestUri, content).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        string result = response.Content.ReadAsStringAsync().Result;
                        // A body of JSON null gives null here, which falls through to the default
                        // object returned at the end of the method.
                        OrganisationDetails details = Newtonsoft.Json.JsonConvert.DeserializeObject<OrganisationDetails>(result);
                        if (details != null)
                        {
                            // The name and image come from preferences rather than from the server
                            // and overwrite whatever the response held; EmployeeImage defaults to
                            // an empty string.
                            details.EmployeeName = employeeName;
                            details.Base64String = pref.GetString("EmployeeImage", "");
                            return Newtonsoft.Json.JsonConvert.SerializeObject(details);
                        }
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                    {
                        Toast.MakeText(this.context, "Error occured while loading data, please try again.", ToastLength.Short).Show();
                        return Newtonsoft.Json.JsonConvert.SerializeObject(new OrganisationDetails());
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        Toast.MakeText(this.context, "You are not authorized", ToastLength.Short).Show();
                        return Newtonsoft.Json.JsonConvert.SerializeObject(new OrganisationDetails());
                    }
                }
            }
            catch (Exception)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(new OrganisationDetails());
            }
            // Reached on success with null details, or on any status other than success, 500 or
            // 401.
            return Newtonsoft.Json.JsonConvert.SerializeObject(new OrganisationDetails());
        }


        /// <summary>
        /// Fetches the year list from form16yearlist as a JSON object of string keys to string
        /// values and returns it as a JSON array of KeyValuePair objects. For example, {"a":"x"}
        /// becomes a one-element array with Key a and Value x. Every path returns a JSON array,
        /// which is empty for no data, errors, no network or exceptions.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export]
        public string GetFinancialYearsBasedonEmployee()
        {
            // The lock is held across the whole blocking HTTP call, so concurrent bridge calls
            // queue behind it.
            lock (collisionLock)
            {
                this.dialog.SetMessage("Loading..");
                this.dialog.Show();
                try
                {
                    // Connectivity is checked once per call; when offline, the method skips the
                    // request and reaches the toast and empty-array return at the end.
                    NetworkConnectivity networkConnectivity = new NetworkConnectivity();
                    Dictionary<string, string> yearList = new Dictionary<string, string>();
                    if (networkConnectivity.isNetworkConnected)
                    {
                        // The inner catch covers the request and parsing and toasts the exception
                        // text; the outer catch covers failures before it, such as in the
                        // connectivity check.
                        try
                        {
                            using (var client = new HttpClient())
                            {
                                client.BaseAddress = new Uri(serviceUrl);
                                client.DefaultRequestHeaders.Accept.Clear();
                                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                                client.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                                client.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);
                                Uri requestUri = new Uri(serviceUrl + "form16yearlist");
                                RegisterMobileDevice sendData = new RegisterMobileDevice();
                                sendData.employeeNumber = employeeNumber;
                                var json = Newtonsoft.Json.JsonConvert.SerializeObject(sendData);
                                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                                HttpResponseMessage response = client.PostAsync(requestUri, content).Result;
                                if (response.IsSuccessStatusCode)
                                {
                                    string result = response.Content.ReadAsStringAsync().Result;
                                    // A body of JSON null gives null and is handled as the empty
                                    // case below; a body that is a JSON array throws and goes to
                                    // the inner catch.
                                    yearList = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(result);
                                    // No data is not treated as an error: after the toast, control
                                    // falls to the empty-array return after this if.
                                    if (yearList == null || yearList.Count == 0)
                                    {
                                        Toast.MakeText(context, "No data available, please contact your HR.", ToastLength.Short).Show();
                                    }
                                    else
                                    {
                                        // Entries are copied into KeyValuePair objects in the
                                        // dictionary's enumeration order, and that order is the
                                        // order the page receives.
                                        List<KeyValuePair> value = new List<KeyValuePair>();
                                        foreach (KeyValuePair<string, string> keyValuePair in yearList)
                                        {
                                            KeyValuePair val = new KeyValuePair();
                                            val.Key = keyValuePair.Key;
                                            val.Value = keyValuePair.Value;
                                            value.Add(val);
                                        }
                                        this.dialog.Hide();
                                        return Newtonsoft.Json.JsonConvert.SerializeObject(value);
                                    }
                                    this.dialog.Hide();
                                    return Newtonsoft.Json.JsonConvert.SerializeObject(new List<KeyValuePair>());
                                }
                                else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                                {
                                    this.dialog.Hide();
                                    Toast.MakeText(this.context, "Error occured while loading data, please try again.", ToastLength.Short).Show();
                                    return Newtonsoft.Json.JsonConvert.SerializeObject(new List<KeyValuePair>());
                                }
                                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                                {
                                    this.dialog.Hide();
                                    Toast.MakeText(this.context, "You are not authorized", ToastLength.Short).Show();
                                    return Newtonsoft.Json.JsonConvert.SerializeObject(new List<KeyValuePair>());
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            dialog.Hide();
                            Toast.MakeText(this.context, x.ToString(), ToastLength.Short).Show();
                            return Newtonsoft.Json.JsonConvert.SerializeObject(new List<KeyValuePair>());
                        }
                        // Reached for a status other than success, 500 or 401, such as 404, which
                        // returns an empty array with no toast.
                        dialog.Hide();
                        return Newtonsoft.Json.JsonConvert.SerializeObject(new List<KeyValuePair>());
                    }
                    // Offline path: the dialog is hidden before the toast, and the page still
                    // receives a parseable empty array.
                    dialog.Hide();
                    Toast.MakeText(this.context, "Please check your network connectivity", ToastLength.Short).Show();
                    return Newtonsoft.Json.JsonConvert.SerializeObject(new List<KeyValuePair>());
                }
                catch (Exception x)
                {
                    dialog.Hide();
                    Toast.MakeText(this.context, x.ToString(), ToastLength.Short).Show();
                    return Newtonsoft.Json.JsonConvert.SerializeObject(new List<KeyValuePair>());
                }
            }
        }
        /// <summary>
        /// Asks form16fileName for the file name of one year and returns it as a plain string, not
        /// as JSON. The body is expected to be a JSON string literal, so a body of "name" in quotes
        /// comes back as name. Error, offline and exception paths return an empty string.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export]
        public string GetForm16BasedonYear(string yearId)
        {
            lock (collisionLock)
            {
                this.dialog.SetMessage("Loading..");
                this.dialog.Show();
                try
                {
                    NetworkConnectivity networkConnectivity = new NetworkConnectivity();
                    string result = string.Empty;
                    if (networkConnectivity.isNetworkConnected)
                    {
                        using (var client = new HttpClient())
                        {
                            client.BaseAddress = new Uri(serviceUrl);
                            client.DefaultRequestHeaders.Accept.Clear();
                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            client.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                            client.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);
                            Uri requestUri = new Uri(serviceUrl + "form16fileName");
                            RegisterMobileDevice sendData = new RegisterMobileDevice();
                            sendData.employeeNumber = employeeNumber;
                            // yearId from JavaScript is sent unchanged as financialYearId, with no
                            // check; null or empty values are sent as they are.
                            sendData.financialYearId = yearId;
                            var json = Newtonsoft.Json.JsonConvert.SerializeObject(sendData);
                            HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                            HttpResponseMessage response = client.PostAsync(requestUri, content).Result;
                            if (response.IsSuccessStatusCode)
                            {
                                string fileName = response.Content.ReadAsStringAsync().Result;
                                // A blank body counts as no data for the chosen year and returns
                                // an empty string without deserializing.
                                if (string.IsNullOrWhiteSpace(fileName))
                                {
                                    this.dialog.Hide();
                                    Toast.MakeText(context, "No data available for the selected year, please contact your HR.", ToastLength.Short).Show();
                                    return string.Empty;
                                }
                                // A body that is not a quoted JSON string, such as bare text,
                                // throws here; the outer catch then toasts the exception and
                                // returns an empty string.
                                result = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(fileName);
                                this.dialog.Hide();
                                return result;
                            }
                            else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                            {
                                this.dialog.Hide();
                                Toast.MakeText(this.context, "Error occured while loading data, please try again.", ToastLength.Short).Show();
                                return result;
                            }
                            else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                this.dialog.Hide();
                                Toast.MakeText(this.context, "You are not authorized", ToastLength.Short).Show();
                                return result;
                            }
                        }
                    }
                    else
                    {
                        this.dialog.Hide();
                        Toast.MakeText(this.context, "Please check your network connectivity", ToastLength.Short).Show();
                        return string.Empty;
                    }
                }
                catch (Exception x)
                {
                    dialog.Hide();
                    Toast.MakeText(this.context, x.ToString(), ToastLength.Short).Show();
                    return string.Empty;
                }
                // Reached for statuses other than success, 500 and 401, and returns an empty
                // string with no toast.
                dialog.Hide();
                return "";
            }
        }
        /// <summary>
        /// Same shape as the year list, but from form16fileNames: a JSON object of string pairs
        /// becomes a JSON array of KeyValuePair. A blank body, offline state or exception returns
        /// an empty string rather than an empty array, so the page must handle both forms.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export]
        public string GetAllForm16s()
        {
            lock (collisionLock)
            {
                this.dialog.SetMessage("Loading..");
                this.dialog.Show();
                try
                {
                    NetworkConnectivity networkConnectivity = new NetworkConnectivity();
                    Dictionary<string, string> fileNames = new Dictionary<string, string>();
                    if (networkConnectivity.isNetworkConnected)
                    {
                        using (var client = new HttpClient())
                        {
                            client.BaseAddress = new Uri(serviceUrl);
                            client.DefaultRequestHeaders.Accept.Clear();
                            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                            client.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                            client.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);
                            Uri requestUri = new Uri(serviceUrl + "form16fileNames");
                            RegisterMobileDevice sendData = new RegisterMobileDevice();
                            sendData.employeeNumber = employeeNumber;
                            var json = Newtonsoft.Json.JsonConvert.SerializeObject(sendData);
                            HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                            HttpResponseMessage response = client.PostAsync(requestUri, content).Result;
                            if (response.IsSuccessStatusCode)
                            {
                                string fileNamesData = response.Content.ReadAsStringAsync().Result;
                                // Checked before deserializing: a blank body returns an empty
                                // string, while a body of JSON null or {} returns an empty array.
                                if (string.IsNullOrWhiteSpace(fileNamesData))
                                {
                                    this.dialog.Hide();
                                    Toast.MakeText(context, "No data available, please contact your HR.", ToastLength.Short).Show();
                                    return string.Empty;
                                }
                                fileNames = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(fileNamesData);
                                if (fileNames == null || fileNames.Count == 0)
                                {
                                    // No Hide here; the empty-array return after the else hides
                                    // the dialog.
                                    Toast.MakeText(context, "No data available, please contact your HR.", ToastLength.Short).Show();
                                }
                                else
                                {
                                    List<KeyValuePair> value = new List<KeyValuePair>();
                                    foreach (KeyValuePair<string, string> keyValuePair in fileNames)
                                    {
                                        KeyValuePair val = new KeyValuePair();
                                        val.Key = keyValuePair.Key;
                                        val.Value = keyValuePair.Value;
                                        value.Add(val);
                                    }
                                    this.dialog.Hide();
                                    return Newtonsoft.Json.JsonConvert.SerializeObject(value);
                                }
                                this.dialog.Hide();
                                return Newtonsoft.Json.JsonConvert.SerializeObject(new List<KeyValuePair>());
                            }
                            else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                            {
                                this.dialog.Hide();
                                Toast.MakeText(this.context, "Error occured while loading data, please try again.", ToastLength.Short).Show();
                                return Newtonsoft.Json.JsonConvert.SerializeObject(new List<KeyValuePair>());
                            }
                            else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                this.dialog.Hide();
                                Toast.MakeText(this.context, "You are not authorized", ToastLength.Short).Show();
                                return Newtonsoft.Json.JsonConvert.SerializeObject(new List<KeyValuePair>());
                            }
                        }
                    }
                    else
                    {
                        this.dialog.Hide();
                        Toast.MakeText(this.context, "Please check your network connectivity", ToastLength.Short).Show();
                        return string.Empty;
                    }
                }
                catch (Exception x)
                {
                    dialog.Hide();
                    Toast.MakeText(this.context, x.ToString(), ToastLength.Short).Show();
                    return string.Empty;
                }
                dialog.Hide();
                return "";
            }
        }
        /// <summary>
        /// Only starts a DownloadTask and returns at once. The lock covers creating and starting
        /// the task, not the download, which runs on AsyncTask's background thread after this
        /// method returns.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export]
        public void DownloadForm16(string yearId)
        {
            lock (collisionLock)
            {
                try
                {
                    DownloadTask task = new DownloadTask(this.context);
                    // Argument order matters: RunInBackground reads index 0 as the employee
                    // number, index 1 as the year id and index 2 as a file name, and the response
                    // header replaces the file name.
                    task.Execute(employeeNumber, yearId, "");
                }
                catch (Exception ex)
                {
                    // Only errors from creating or starting the task reach here; download failures
                    // are handled inside the task.
                    Toast.MakeText(this.context, ex.ToString(), ToastLength.Short).Show();
                }
            }
        }
        /// <summary>
        /// Starts LoginActivity in a new task. NewTask lets StartActivity work when context is not
        /// an Activity, and MultipleTask asks for a separate task even if one exists. The stored
        /// preferences are left as they are.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export]
        public void Logout()
        {
            var intent = new Intent(context, typeof(LoginActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.MultipleTask);
            context.StartActivity(intent);
        }
        /// <summary>
        /// Same launch flags as Logout, aimed at MainActivity.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export]
        public void GotoDashboard()
        {
            var intent = new Intent(context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.MultipleTask);
            context.StartActivity(intent);
        }
        /// <summary>
        /// OnPreExecute shows a dialog on the UI thread, and RunInBackground posts to the form16
        /// endpoint, saves the body and opens a chooser. OnPostExecute then dismisses the dialog
        /// and toasts on success. The task reads its own copy of the token and client identifier
        /// from MyPref rather than sharing the outer object's fields.
        /// </summary>
        public class DownloadTask : AsyncTask<string, string, bool>
        {
            Android.Content.Context context;
            ProgressDialog dialog;
            public static string prefName = "MyPref";
            ISharedPreferences pref;
            ISharedPreferencesEditor editor;
            string serviceUrl = string.Empty;
            private string clientUniqueIdentifier = string.Empty;
            private string token = string.Empty;
            string employeeNumber = string.Empty;
            /// <summary>
            /// The context must be an Activity: RunInBackground casts it to Activity to post error
            /// toasts, and it also supplies ServiceUri and the preferences.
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
            /// Runs on the UI thread before RunInBackground starts.
            /// </summary>
            protected override void OnPreExecute()
            {
                this.dialog.SetMessage("Your file is downloading ...");
                this.dialog.Show();
            }

            /// <summary>
            /// Returns true only when the file was written and the chooser started; every other
            /// outcome returns false. Only 500 and 401 get a toast, posted through RunOnUiThread
            /// because this method runs off the UI thread.
            /// </summary>
            protected override bool RunInBackground(params string[] @params)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        string fileContentBase64 = string.Empty;
                        client.BaseAddress = new Uri(serviceUrl);
                        client.DefaultRequestHeaders.Accept.Clear();
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                        client.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);
                        Uri requestUri = new Uri(serviceUrl + "form16");
                        // Indices follow the Execute call in DownloadForm16: employee number, year
                        // id, then a placeholder file name.
                        string yearId = @params[1];
                        string empNumber = @params[0];
                        string fileName = @params[2];
                        RegisterMobileDevice sendData = new RegisterMobileDevice();
                        sendData.employeeNumber = empNumber;
                        sendData.financialYearId = yearId;
                        var json = Newtonsoft.Json.JsonConvert.SerializeObject(sendData);
                        HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                        HttpResponseMessage response = client.PostAsync(requestUri, content).Result;
                        if (response.IsSuccessStatusCode)
                        {
                            // The Content-Disposition file name replaces the placeholder; a
                            // missing header throws, which the catch turns into false.
                            fileName = response.Content.Headers.ContentDisposition.FileName;
                            if (!String.IsNullOrEmpty(fileName))
                            {
                                // Spaces become underscores before quotes become spaces, so only
                                // the quote spaces are trimmed: "My File.pdf" in quotes becomes
                                // My_File.pdf. GetFileName then strips any directory part.
                                fileName = fileName.Replace(' ', '_');
                                fileName = fileName.Replace('"', ' ').Trim();
                                fileName = System.IO.Path.GetFileName(fileName);
                            }
                            using (var stream = new System.IO.MemoryStream())
                            {
                                // The body is read fully into memory, then Base64-encoded and
                                // decoded again before writing, so the bytes written equal the
                                // bytes received.
                                response.Content.CopyToAsync(stream).Wait();
                                fileContentBase64 = Convert.ToBase64String(stream.ToArray());
                            }

                            // The target is the Downloads folder under the external storage root;
                            // a file of the same name is overwritten, because FileOutputStream
                            // without append truncates it.
                            var path = System.IO.Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, global::Android.OS.Environment.DirectoryDownloads);
                            var filePath = System.IO.Path.Combine(path, fileName);
                            var myfile = new Java.IO.File(filePath);
                            if (!myfile.Exists())
                            {
                                myfile.CreateNewFile();
                            }
                            var stream1 = new Java.IO.FileOutputStream(filePath);
                            stream1.Write(Convert.FromBase64String(fileContentBase64));
                            stream1.Flush();
                            stream1.Close();
                            Intent intent = new Intent(Intent.ActionView);
                            // FileProvider turns the path into a content URI under the app's
                            // provider authority; if the authority or its paths do not cover this
                            // file, GetUriForFile throws and the task returns false.
                            Android.Net.Uri uri = FileProvider.GetUriForFile(context, "com.ralravikemployeeselfservice.belronor.provider", myfile);
                            // The MIME type comes from the file extension, so .pdf gives
                            // application/pdf; an unknown extension leaves it null.
                            var extension = MimeTypeMap.GetFileExtensionFromUrl(filePath);
                            var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
                            intent.SetDataAndType(uri, mimeType);
                            intent.AddFlags(ActivityFlags.NewTask);
                            intent.AddFlags(ActivityFlags.MultipleTask);
                            // GrantReadUriPermission lets the chosen app read the content URI,
                            // which it could not open otherwise.
                            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                            Intent resultIntent = Intent.CreateChooser(intent, "Open With");
                            // The chooser is started before OnPostExecute runs, so it can appear
                            // before the completion toast.
                            context.StartActivity(resultIntent);
                            return true;
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                        {
                            ((Activity)this.context).RunOnUiThread(() => Toast.MakeText(this.context, "Error occured while loading data, please try again.", ToastLength.Short).Show());
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            ((Activity)this.context).RunOnUiThread(() => Toast.MakeText(this.context, "You are not authorized", ToastLength.Short).Show());
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, such as a network, header, write or provider failure, yields
                    // false with no message beyond the dialog closing.
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Runs on the UI thread after RunInBackground; the dialog is dismissed for both
            /// results, and the toast appears only on success.
            /// </summary>
            protected override void OnPostExecute(bool result)
            {
                this.dialog.Dismiss();
                if (result == true)
                {
                    Toast.MakeText(this.context, "Download completed.", ToastLength.Short).Show();
                }
            }

        }
    }
}
