/*
 * Bridges the dashboard page to native code. The constructor loads the stored client identifier,
 * pin and token once. GetEmployeeInfo posts the employee number to the service's
 * "myOrganisationDetails" endpoint, sending the token and identifier as headers. On success it
 * adds the employee name and the stored image to the reply and returns it as JSON. On any failure
 * it returns a serialized empty OrganisationDetails, so the page always receives a JSON object.
 * The remaining methods open other activities.
 */
using Android.Content;
using Android.Webkit;
using Android.OS;
using System;
using System.Text;
using Android.App;
using Java.Interop;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Android.Widget;
using Newtonsoft.Json;
using ESS_Mobile.Models;

namespace ESS_Mobile.JavaScriptInterfaces
{
    public class DashboardJavaSciptInterface : Java.Lang.Object
    {
        Context context = null;
        string employeeNumber = string.Empty;
        string employeeName = string.Empty;

        ISharedPreferences pref;
        ISharedPreferencesEditor editor;
        public static string prefName = "MyPref";
        private string serviceUrl = string.Empty;

        private string clientUniqueIdentifier = string.Empty;
        private string pin = string.Empty;
        private string token = string.Empty;

        /// <summary>
        /// Preferences are read only here, so a token saved later is not seen by an existing
        /// instance.
        /// </summary>
        public DashboardJavaSciptInterface(Context _context, string _employeeNumber, string _employeeName)
        {
            this.context = _context;
            employeeNumber = _employeeNumber;
            employeeName = _employeeName;


            pref = context.GetSharedPreferences(prefName, FileCreationMode.Private);
            editor = pref.Edit();

            // A missing key gives an empty string, which is still sent in the request headers.
            this.clientUniqueIdentifier = pref.GetString("UniqueId", "");
            this.pin = pref.GetString("Pin", "");
            this.token = pref.GetString("Token", "");

            this.serviceUrl = this.context.Resources.GetString(Resource.String.ServiceUri);
        }

        [JavascriptInterface]
        [Export]
        public string GetEmployeeInfo()
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(serviceUrl);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The stored token and client identifier travel in the custom headers
                    // AUTH_TOKEN and CLIENT_IDENTIFIER.
                    httpClient.DefaultRequestHeaders.Add("AUTH_TOKEN", token);
                    httpClient.DefaultRequestHeaders.Add("CLIENT_IDENTIFIER", clientUniqueIdentifier);
                    var requestUri = new Uri(serviceUrl + "myOrganisationDetails");

                    // The registration model is reused as the request body. Only employeeNumber is
                    // set, so the other properties serialize as null.
                    RegisterMobileDevice info = new RegisterMobileDevice();

                    info.employeeNumber = employeeNumber;

                    var json = JsonConvert.SerializeObject(info);


                    HttpContent httpContent = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                    HttpResponseMessage responseMessage = httpClient.PostAsync(requestUri, httpContent).Result;

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        var json1 = responseMessage.Content.ReadAsStringAsync().Result;

                        OrganisationDetails orgDetails = JsonConvert.DeserializeObject<OrganisationDetails>(json1);

                        if (orgDetails != null)
                        {
                            // The name comes from the constructor argument and the image from the
                            // "EmployeeImage" preference, not from the server. The image is an
                            // empty string if it was never stored.
                            orgDetails.EmployeeName = employeeName;

                            orgDetails.Base64String = pref.GetString("EmployeeImage", "");

                            return JsonConvert.SerializeObject(orgDetails);
                        }
                    }
                    else 
                    {
                        // Only 500 and 401 get a toast. Any other failure status falls through to
                        // the final return with no message.
                        if (responseMessage.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                        {
                            Toast.MakeText(context, "Error occured while loading data, please try again.", ToastLength.Short).Show();
                            return JsonConvert.SerializeObject(new OrganisationDetails());
                        }
                        else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            Toast.MakeText(context, "You are not authorized", ToastLength.Short).Show();
                            return JsonConvert.SerializeObject(new OrganisationDetails());
                        }
                    }
                }

            }
            catch (Exception)
            {
                
               // Network, URI and JSON errors all give the page an empty object instead of an
               // error.
               return JsonConvert.SerializeObject(new OrganisationDetails());
            }
            return JsonConvert.SerializeObject(new OrganisationDetails());
        }

        [JavascriptInterface]
        [Export]
        public void GotoPaySlipsActivity()
        {
            // NewTask is required when starting an activity from a non-activity context. Combined
            // with MultipleTask, each call may open the screen in a new task.
            Intent myIntent = new Intent(context, typeof(PaySlipActivity));
            myIntent.AddFlags(ActivityFlags.NewTask);
            myIntent.AddFlags(ActivityFlags.MultipleTask);
            context.StartActivity(myIntent);
        }

        [JavascriptInterface]
        [Export]
        public void GotoMyProfileActivity()
        {
            Intent myIntent = new Intent(context, typeof(MyProfileActivity));
            myIntent.AddFlags(ActivityFlags.NewTask);
            myIntent.AddFlags(ActivityFlags.MultipleTask);
            context.StartActivity(myIntent);
        }

        [JavascriptInterface]
        [Export]
        public void GotoFormSxtActivity()
        {
            Intent myIntent = new Intent(context, typeof(FormSxtActivity));
            myIntent.AddFlags(ActivityFlags.NewTask);
            myIntent.AddFlags(ActivityFlags.MultipleTask);
            context.StartActivity(myIntent);
        }

        [JavascriptInterface]
        [Export]
        public void Logout()
        {
            // Logout only opens LoginActivity. The stored token, pin and identifier stay in
            // preferences.
            Intent myIntent = new Intent(context, typeof(LoginActivity));
            myIntent.AddFlags(ActivityFlags.NewTask);
            myIntent.AddFlags(ActivityFlags.MultipleTask);
            context.StartActivity(myIntent);
        }
    }



}
