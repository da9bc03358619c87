/*
 * String-only holder for one employee's phone numbers and email addresses, grouped as personal,
 * alternate and office channels; MyDetails holds a single instance as MobileContact.
 */
namespace ESS_Mobile.Models
{
    public class Contact
    {
        public string AltLandLine { get; set; }
        public string AltMobileNo { get; set; }
        public string LandLine { get; set; }
        public string MobileNo { get; set; }
        public string OfficeCUG1 { get; set; }
        public string OfficeCUG2 { get; set; }
        public string OfficeEmailId { get; set; }
        public string OfficeLandline1 { get; set; }
        public string OfficeLandline2 { get; set; }
        public string PersonalEmailId { get; set; }
    }
}
