using Android;
using Xunit;

namespace ESS_Mobile.Tests
{
    public class AuthTests : DeviceTest
    {
        [Fact]
        public void RegisteringAKnownEmployeeSavesThemAndAsksForTheOtp()
        {
            Launch();
            // Kept so that, after Back, the test can tell the OTP screen was stacked on the ID
            // screen rather than replacing it.
            var askEmpId = Device.TopWebView;
            Page("GetEmployeeDetails", "1001");
            Assert.Equal("1001", Pref("empnum"));
            Assert.Equal("Asha Rao", Pref("empname"));
            AssertTop<OTPActivity>("MyOTPVerification.html");
            // The OTP page shows the name followed directly by the number in brackets, with no
            // space between them.
            Assert.Equal("Asha Rao(1001)", Page("GetEmployeeInfo"));

            Device.Back();
            Assert.Same(askEmpId, Device.TopWebView);
        }

        [Fact]
        public void RegisteringAnEmptyOrUnknownEmployeeToastsAndStays()
        {
            Launch();
            Page("GetEmployeeDetails", "");
            Page("GetEmployeeDetails", "9999");
            // With no request names given, every call gets 404, which the app toasts the same way
            // as an unknown employee; nothing is saved in either case.
            WithBackEndAnsweringNotFound(() => Page("GetEmployeeDetails", "1001"));
            Assert.Equal(new[] { "Please enter your Employee ID", "Mobile Registration Failed, please try again.", "Mobile Registration Failed, please try again." }, Device.Toasts);
            AssertTop<AskEmpIdActivity>("AskEmpId.html");
            Assert.Null(Pref("empnum"));
        }

        [Fact]
        public void OnlyTheLatestTextedOtpVerifiesTheDevice()
        {
            Launch();
            Page("GetEmployeeDetails", "1002");
            string first = LatestOtp("1002");
            // Resending overwrites the OTP the server holds for the employee, so the first code no
            // longer matches.
            Page("ResendOTP");
            string second = LatestOtp("1002");
            Assert.NotEqual(first, second);

            Page("OTPVerification", first, "xunit");
            AssertTop<OTPActivity>("MyOTPVerification.html");
            // A rejected OTP leaves no device identifier saved and keeps the OTP page up.
            Assert.Null(Pref("UniqueId"));
            Assert.Equal(new[] { "OTP Verification Failed" }, Device.Toasts);

            var otp = Device.TopWebView;
            Page("OTPVerification", second, "xunit");
            Assert.False(string.IsNullOrEmpty(Pref("UniqueId")));
            AssertTop<PinGenActivity>("MyPinGeneration.html");
            Device.Back();
            Assert.Same(otp, Device.TopWebView);
        }

        [Fact]
        public void SettingAPinSavesItWithTheTokenAndAsksToLogIn()
        {
            RegisterWithPin("1001", "1357");
            Assert.Equal("1357", Pref("Pin"));
            Assert.False(string.IsNullOrEmpty(Pref("Token")));
            AssertTop<LoginActivity>("MyLogin.html");
        }

        [Fact]
        public void LoggingInLoadsTheProfileAndPhotoOnlyWithTheRightPin()
        {
            RegisterWithPin("1001", "1357");
            Page("UserVerification", "7531");
            WithBackEndAnsweringNotFound(() => Page("UserVerification", "1357"));
            // Here only ValidatePIN answers True with a token, so the PIN check passes, yet login
            // still fails once the follow-up requests get 404.
            WithBackEndAnsweringNotFound(() => Page("UserVerification", "1357"), "ValidatePIN");
            Assert.Equal(new[] { "Login Failed", "Login Failed", "Login Failed" }, Device.Toasts);
            AssertTop<LoginActivity>("MyLogin.html");

            Page("UserVerification", "1357");
            Assert.Contains("\"FirstName\":\"Asha\"", Pref("MyProfileInfo"));
            Assert.StartsWith("iVBOR", Pref("EmployeeImage"));
            AssertTop<MainActivity>("Dashboard.html");
        }

        [Fact]
        public void AForgottenPinIsResetThroughATextedOtp()
        {
            RegisterWithPin("1002", "1111");
            WithBackEndAnsweringNotFound(() => Page("RequestforResetPin"));
            AssertTop<LoginActivity>("MyLogin.html");
            // The reset request has the server text a new OTP for the employee, which the next
            // step reads back from the outbox.
            Page("RequestforResetPin");
            AssertTop<OTPActivity>("MyOTPVerification.html");
            Page("OTPVerification", LatestOtp("1002"), "xunit");
            AssertTop<PinGenActivity>("MyPinGeneration.html");
            Page("PinSetting", "2222");
            AssertTop<LoginActivity>("MyLogin.html");

            // Setting 2222 replaced the PIN the server holds, so 1111 now fails; the earlier reset
            // attempt against the 404 back end gave the first toast.
            Page("UserVerification", "1111");
            Assert.Equal(new[] { "PIN reset failed.", "Login Failed" }, Device.Toasts);
            Page("UserVerification", "2222");
            AssertTop<MainActivity>("Dashboard.html");
        }

        [Fact]
        public void EachStepToastsItsFailureWhileTheBackEndIsDown()
        {
            Launch();
            WithBackEndDown(() => Page("GetEmployeeDetails", "1001"));
            Page("GetEmployeeDetails", "1001");
            // A failed resend reuses the registration failure toast, which is why that toast
            // appears twice in the list below.
            WithBackEndDown(() => { Page("OTPVerification", LatestOtp("1001"), "xunit"); Page("ResendOTP"); });
            // The OTP texted before the stop still works, because the server keeps OTPs in a
            // static dictionary that a restart does not clear.
            Page("OTPVerification", LatestOtp("1001"), "xunit");
            WithBackEndDown(() => Page("PinSetting", "1357"));
            Page("PinSetting", "1357");
            WithBackEndDown(() => { Page("UserVerification", "1357"); Page("RequestforResetPin"); });

            Assert.Equal(new[] { "Mobile Registration Failed, please try again.", "OTP Verification Failed", "Mobile Registration Failed, please try again.",
                "Pin Registration failed, please try again.", "Login Failed", "PIN reset failed." }, Device.Toasts);
            // No progress dialog may be left showing after a failed step.
            Assert.Empty(Device.Dialogs);
            AssertTop<LoginActivity>("MyLogin.html");
        }
    }
}
