/*
 * String-only record of one emergency contact; MyDetails keeps them in a list, so several may be
 * stored.
 */
namespace ESS_Mobile.Models
{
    public class EmergencyContact
    {
        public string AlternateNumber { get; set; }
        public string ContactNumber { get; set; }
        public string EmailId { get; set; }
        public string PersonName { get; set; }
        public string PreferredLanguage { get; set; }
        public string Relation { get; set; }
    }
}
