/*
 * Holds an e-mail address and a message as two settable strings.
 */
namespace Bribeto.Shared
{
    public class FeedbackItem
    {
        public string Email { get; set; }
        public string Message { get; set; }
    }
}
