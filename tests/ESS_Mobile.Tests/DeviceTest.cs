using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android;
using Android.App;
using Android.Content;
using EssServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ESS_Mobile.Tests
{
    // Runs each test on a fresh device, against the back-end stand-in at the address in Strings.xml.
    public abstract class DeviceTest
    {
        /// <summary>
        /// First throws if Strings.xml has no AuthUri string. The value is both the address the
        /// server listens on and a prefix for request paths, as in AuthUri +
        /// "api/mobile/ValidatePIN" in the service tests.
        /// </summary>
        protected static readonly string AuthUri = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources/values/Strings.xml"))
            .Root.Elements("string").First(e => (string)e.Attribute("name") == "AuthUri").Value;

        /// <summary>
        /// Reassigned each time WithBackEndDown restarts the server, so the next StopAsync stops
        /// the current instance.
        /// </summary>
        static WebApplication backEnd;

        static DeviceTest()
        {
            backEnd = Server.Start(AuthUri);
        }

        protected DeviceTest()
        {
            // Only the device is reset; the server's OTPs, devices, tokens and outbox carry over
            // from test to test, which is why LatestOtp takes the last match.
            Device.Reset();
        }

        protected static Activity Launch()
        {
            return Device.Launch(typeof(Resource).Assembly);
        }

        protected static object Page(string method, params object[] args)
        {
            // Throws a NullReferenceException when no WebView is on top.
            return Device.TopWebView.Call("android", method, args);
        }

        protected static string Pref(string key)
        {
            // Gives null for a key that was never saved.
            return Device.Top.GetSharedPreferences("MyPref", FileCreationMode.Private).GetString(key, null);
        }

        protected static void SavePref(string key, string value)
        {
            Device.Top.GetSharedPreferences("MyPref", FileCreationMode.Private).Edit().PutString(key, value).Commit();
        }

        // Runs the steps with the back end stopped, as on a phone that cannot reach it.
        protected static void WithBackEndDown(Action steps)
        {
            backEnd.StopAsync().Wait();
            try
            {
                steps();
            }
            finally
            {
                backEnd = Server.Start(AuthUri);
            }
        }

        // Runs the steps with a back end that answers each of the given auth requests with "True" and a token,
        // and every other request with 404 Not Found.
        protected static void WithBackEndAnsweringNotFound(Action steps, params string[] answered)
        {
            // The real server is stopped first so that this bare app can bind the same address.
            // Only the listed /api/mobile routes are mapped, and ASP.NET Core answers any other
            // path with 404.
            WithBackEndDown(() =>
            {
                var notFound = WebApplication.Create();
                notFound.Urls.Add(AuthUri);
                foreach (string request in answered)
                    notFound.MapPost("/api/mobile/" + request, () => Results.Json(new { result = "True", token = "token" }));
                notFound.StartAsync().Wait();
                try
                {
                    steps();
                }
                finally
                {
                    // Stopped before the outer finally restarts the real server, since both listen
                    // on AuthUri.
                    notFound.StopAsync().Wait();
                }
            });
        }

        protected static string LatestOtp(string employeeNumber)
        {
            // Takes the newest matching outbox line and the text after ": ". For "OTP for 1001:
            // 123456" that is "123456". The ": " in the prefix keeps 1001 from matching lines for
            // 10012, and Last throws if no OTP was sent.
            return Server.Outbox.Last(t => t.StartsWith("OTP for " + employeeNumber + ": ")).Split(": ")[1];
        }

        protected static void AssertTop<T>(string page) where T : Activity
        {
            Assert.IsType<T>(Device.Top);
            Assert.Equal("file:///android_asset/www/" + page, Device.TopWebView.Url);
        }

        protected static void RegisterWithPin(string employeeNumber, string pin)
        {
            Launch();
            Page("GetEmployeeDetails", employeeNumber);
            Page("OTPVerification", LatestOtp(employeeNumber), "xunit");
            Page("PinSetting", pin);
        }

        protected static void LogIn(string employeeNumber)
        {
            // The PIN is fixed at 2468, which the service tests repeat when they call ValidatePIN
            // directly.
            RegisterWithPin(employeeNumber, "2468");
            Page("UserVerification", "2468");
            AssertTop<MainActivity>("Dashboard.html");
        }
    }
}
