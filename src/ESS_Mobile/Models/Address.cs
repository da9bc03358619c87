/*
 * String-only holder for one address, with its type label and postal code; MyDetails keeps a list
 * of these, so an employee can have several.
 */
namespace ESS_Mobile.Models
{
    public class Address
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressType { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string PinCode { get; set; }
        public string State { get; set; }
    }
}
