/*
 * String-only record of one family member. The birth date is text, not a date type, and MyDetails
 * keeps these in a list.
 */
namespace ESS_Mobile.Models
{
    public class Family
    {
        public string BirthDate { get; set; }
        public string FirstName { get; set; }
        public string Gender { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Relation { get; set; }
        public string RelationType { get; set; }
    }
}
