/*
 * One string-only model carries the device-registration request and reply and also serves as the
 * dashboard request body. Newtonsoft uses property names as JSON keys by default, so these names
 * must match the server's keys, and flags such as result stay strings like "True".
 */
using Android.OS;

namespace ESS_Mobile.Models
{
    public class RegisterMobileDevice
    {
        public string employeeNumber { get; set; }
        public string employeeName { get; set; }
        public string appName { get; set; }
        public string otp { get; set; }
        public string userAgent { get; set; }
        public string clientUniqueIdentifier { get; set; }
        public string isNewRegistration { get; set; }
        public string result { get; set; }
        public string message { get; set; }
        public string pin { get; set; }
        public string token { get; set; }
        public string startYYMM { get; set; }
        public string endYYMM { get; set; }
        public string YYMM { get; set; }
        public string financialYearId { get; set; }
    }
}
