using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android;
using Android.Content;
using ESS_Mobile.Models;
using Newtonsoft.Json;
using Xunit;

namespace ESS_Mobile.Tests
{
    public class ServiceTests : DeviceTest
    {
        static List<KeyValuePair> List(object json)
        {
            // The cast requires the page method to have returned a string.
            return JsonConvert.DeserializeObject<List<KeyValuePair>>((string)json);
        }

        static string Pairs(object json)
        {
            // Keeps list order, giving text such as "2024-25=2404-2503, 2023-24=2304-2403".
            return string.Join(", ", List(json).Select(p => p.Key + "=" + p.Value));
        }

        static void AssertHandedOn(string uri, string mimeType)
        {
            // Single fails unless exactly one intent was handed on: a chooser wrapping a view
            // intent for the file's content URI and MIME type.
            Intent chooser = Device.HandedOn.Single();
            Assert.Equal(Intent.ActionChooser, chooser.Action);
            Assert.Equal(Intent.ActionView, chooser.Target.Action);
            Assert.Equal(uri, chooser.Target.Data.ToString());
            Assert.Equal(mimeType, chooser.Target.Type);
        }

        [Fact]
        public void DashboardShowsTheEmployeeAndOpensEachScreen()
        {
            LogIn("1001");
            var details = JsonConvert.DeserializeObject<OrganisationDetails>((string)Page("GetEmployeeInfo"));
            Assert.Equal("Asha Rao", details.EmployeeName);
            Assert.Equal("Senior Engineer", details.Designation);
            // The photo in the dashboard info must equal the image saved at login.
            Assert.Equal(Pref("EmployeeImage"), details.Base64String);

            var dashboard = Device.TopWebView;
            Page("GotoPaySlipsActivity");
            AssertTop<PaySlipActivity>("PaySlip.html");
            Device.Back();
            Assert.Same(dashboard, Device.TopWebView);
            Page("GotoMyProfileActivity");
            AssertTop<MyProfileActivity>("MyProfile.html");
            Device.Back();
            Page("GotoFormSxtActivity");
            AssertTop<FormSxtActivity>("MyFormSxt.html");
            Device.Back();
            AssertTop<MainActivity>("Dashboard.html");
            Page("Logout");
            AssertTop<LoginActivity>("MyLogin.html");
        }

        [Fact]
        public async Task ProfileIsSavedUntilRefreshedAndRefusedOnAStaleToken()
        {
            LogIn("1002");
            Page("GotoMyProfileActivity");
            // Overwriting the saved profile shows that GetPersonalProfile(false) answers from the
            // preference without the server, while true fetches the server's copy and saves it.
            SavePref("MyProfileInfo", "{}");
            Assert.Equal("{}", Page("GetPersonalProfile", false));
            var profile = JsonConvert.DeserializeObject<MyDetails>((string)Page("GetPersonalProfile", true));
            Assert.Equal("Ravi", profile.MobilePersonal.FirstName);
            Assert.Equal(2, profile.MobileFamilyMembers.Count);
            Assert.Equal(JsonConvert.SerializeObject(profile), Pref("MyProfileInfo"));

            // Checking the PIN again outside the app makes the server issue a new token for this
            // device. The token the app saved no longer matches, so the service filter answers
            // 401, which the app toasts as not authorized.
            string body = JsonConvert.SerializeObject(new RegisterMobileDevice { clientUniqueIdentifier = Pref("UniqueId"), pin = "2468" });
            using (var client = new HttpClient())
                await client.PostAsync(AuthUri + "api/mobile/ValidatePIN", new StringContent(body, Encoding.UTF8, "application/json"));
            Page("GetPersonalProfile", true);
            Assert.Equal("You are not authorized", Device.Toasts.Last());

            Page("GotoMainActivity");
            AssertTop<MainActivity>("Dashboard.html");
        }

        [Fact]
        public void PayslipsAreListedByYearAndDownloaded()
        {
            LogIn("1001");
            Page("GotoPaySlipsActivity");
            // The server maps each payslip month to its April-to-March year. 2403 has month 3,
            // below 4, so its year starts in 23 and becomes 2304-2403, labelled 2023-24; 2404
            // gives 2404-2503. Years come newest first.
            Assert.Equal("2024-25=2404-2503, 2023-24=2304-2403", Pairs(Page("GetFinancialYearsBasedonEmployee")));
            // The server keeps payslips whose YYMM compares ordinally between the two bounds,
            // oldest first, and names each by month, so 2402 becomes Feb 2024.
            Assert.Equal("Feb 2024=2402, Mar 2024=2403", Pairs(Page("GetPaySlipsBasedonYear", "2304", "2403")));
            Assert.Empty(List(Page("GetPaySlipsBasedonYear", "2204", "2303")));
            Assert.Equal("No data available for the selected year, please contact your HR.", Device.Toasts.Last());

            // No payslip exists for 2304, so the server answers 404, and nothing is written,
            // handed on or toasted as complete.
            Page("DownloadPaySlip", "2304");
            Assert.Empty(Device.HandedOn);
            Assert.DoesNotContain("Download completed.", Device.Toasts);

            Page("DownloadPaySlip", "2403");
            string file = Path.Combine(Device.ExternalStorage, "Download", "Payslip_1001_2403.txt");
            // Net pay is the sum of earnings minus the sum of deductions, shown with two decimals.
            Assert.Contains("Net pay: 58660.00", File.ReadAllText(file));
            AssertHandedOn("content://com.example.payslipviewer.provider/Download/Payslip_1001_2403.txt", "text/plain");
            Assert.Equal("Download completed.", Device.Toasts.Last());
            Assert.Empty(Device.Dialogs);

            Page("GotoDashboard");
            AssertTop<MainActivity>("Dashboard.html");
        }

        [Fact]
        public void Form16sAreListedByYearAndDownloaded()
        {
            LogIn("1001");
            Page("GotoFormSxtActivity");
            Assert.Equal("2022-23=23, 2023-24=24", Pairs(Page("GetFinancialYearsBasedonEmployee")));
            // For an unknown year id the server returns an empty 200 reply, which the page method
            // passes on as an empty string.
            Assert.Equal("Form16_1001_2023-24.txt", Page("GetForm16BasedonYear", "24"));
            Assert.Equal("", Page("GetForm16BasedonYear", "25"));
            // Here the file names are the keys and the year ids the values, the reverse of the
            // year list.
            Assert.Equal("Form16_1001_2022-23.txt=23, Form16_1001_2023-24.txt=24", Pairs(Page("GetAllForm16s")));

            // Id 25 has no Form 16, so the download stops at the server's 404.
            Page("DownloadForm16", "25");
            Assert.Empty(Device.HandedOn);
            Assert.DoesNotContain("Download completed.", Device.Toasts);

            Page("DownloadForm16", "24");
            string file = Path.Combine(Device.ExternalStorage, "Download", "Form16_1001_2023-24.txt");
            Assert.Contains("Tax deducted: 47600.00", File.ReadAllText(file));
            AssertHandedOn("content://com.ralravikemployeeselfservice.belronor.provider/Download/Form16_1001_2023-24.txt", "text/plain");
        }

        [Fact]
        public void ScreensAndDownloadsStayUpWhileTheBackEndIsDown()
        {
            LogIn("1001");
            // With the back end down, GetEmployeeInfo must give a serialized empty
            // OrganisationDetails instead of failing, on every screen tried below.
            string none = JsonConvert.SerializeObject(new OrganisationDetails());
            WithBackEndDown(() => Assert.Equal(none, Page("GetEmployeeInfo")));
            Page("GotoFormSxtActivity");
            WithBackEndDown(() => { Assert.Equal(none, Page("GetEmployeeInfo")); Page("DownloadForm16", "24"); });
            Page("GotoDashboard");
            Page("GotoPaySlipsActivity");
            WithBackEndDown(() => { Assert.Equal(none, Page("GetEmployeeInfo")); Page("DownloadPaySlip", "2403"); });

            // None of the failed downloads may leave a dialog open, hand a file on or report
            // completion.
            Assert.Empty(Device.Dialogs);
            Assert.Empty(Device.HandedOn);
            Assert.DoesNotContain("Download completed.", Device.Toasts);
        }
    }
}
