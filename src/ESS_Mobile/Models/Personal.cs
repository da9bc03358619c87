/*
 * String-only record of an employee's personal facts. The birth date is text, and MyDetails holds
 * one as MobilePersonal.
 */
namespace ESS_Mobile.Models
{
    public class Personal
    {
        public string BirthDate { get; set; }
        public string BloodGroup { get; set; }
        public string FirstName { get; set; }
        public string Gender { get; set; }
        public string LastName { get; set; }
        public string MaritalStatus { get; set; }
        public string MiddleName { get; set; }
        public string Nationality { get; set; }
    }
}
