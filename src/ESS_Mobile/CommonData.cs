/*
 * Holds lists of financial years and pay slips as string key/value pairs, using its own mutable
 * KeyValuePair class instead of the framework struct.
 */
using System.Collections.Generic;

namespace ESS_Mobile
{
    public class CommonData
    {
        public List<KeyValuePair> FinancialYears { get; set; }
        public List<KeyValuePair> PaySlips { get; set; }
    }

    public class KeyValuePair
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
