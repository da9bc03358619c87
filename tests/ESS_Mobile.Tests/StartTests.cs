/*
 * Checks the app's start-up flow through the DeviceTest harness: which activity and page end on
 * top, which object the web view exposes as "android", and how a saved "Pin" preference changes
 * that.
 */
using Android;
using ESS_Mobile.JavaScriptInterfaces;
using Xunit;

namespace ESS_Mobile.Tests
{
    public class StartTests : DeviceTest
    {
        [Fact]
        public void LaunchAsksForEmployeeIdUntilPinIsSaved()
        {
            Launch();
            AssertTop<AskEmpIdActivity>("AskEmpId.html");
            Assert.IsType<AskEmployeeIdJavaScriptInterface>(Device.TopWebView.JavascriptInterfaces["android"]);

            // With a pin saved, the next launch goes to login instead.
            SavePref("Pin", "1234");
            Launch();
            AssertTop<LoginActivity>("MyLogin.html");
            Assert.IsType<LoginJavaScriptInterface>(Device.TopWebView.JavascriptInterfaces["android"]);
        }

        [Fact]
        public void DashboardToastsEachPermissionAnswerOnce()
        {
            Launch().StartActivity(typeof(MainActivity));
            AssertTop<MainActivity>("Dashboard.html");
            Assert.Equal(new[] { "Write External Storage Access is given", "Read External Storage Access is given", "Read Phone State Access is given" }, Device.Toasts);

            // A second dashboard start must add no toasts, so the count stays at three.
            Device.Top.StartActivity(typeof(MainActivity));
            Assert.Equal(3, Device.Toasts.Count);
        }

        [Fact]
        public void BackRestartsLoginOncePinIsSaved()
        {
            Launch();
            // The pin is saved only after launch, so Back alone must reach login.
            SavePref("Pin", "1234");
            Device.Back();
            AssertTop<LoginActivity>("MyLogin.html");
        }
    }
}
