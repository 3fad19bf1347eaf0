/*
 * Plain data holder for a user's code, name, plan key and trial flag.
 */
namespace PrintInvoice
{
    internal class AuthorityData
    {
        public string user_code { get; set; }
        public string user_name { get; set; }
        public string plan_key { get; set; }
        public bool is_trial { get; set; }
    }
}
