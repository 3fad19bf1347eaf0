/*
 * Pairs an authority record with a command and message text.
 */
namespace PrintInvoice
{
    internal class MessageData
    {
        public AuthorityData authority { get; set; }
        public string command { get; set; }

        public string message { get; set; }
    }
}
