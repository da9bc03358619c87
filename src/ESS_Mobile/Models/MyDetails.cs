/*
 * Groups one employee's personal and contact records with lists of family members, addresses and
 * emergency contacts into one object.
 */
using System.Collections.Generic;

namespace ESS_Mobile.Models
{
    public class MyDetails
    {
        public Personal MobilePersonal { get; set; }
        public Contact MobileContact { get; set; }
        public List<Family> MobileFamilyMembers { get; set; }
        public List<Address> MobileAddresses { get; set; }
        public List<EmergencyContact> MobileEmergencyContacts { get; set; }
    }
}
