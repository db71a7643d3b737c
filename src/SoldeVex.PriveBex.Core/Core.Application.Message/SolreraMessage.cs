/*
 * Plain result types: a message with its type and text, and a result that pairs returned data with
 * a success flag and a message.
 */
namespace SoldeVex.PriveBex.Core.Application.Message
{
    public enum MessageType
    {
        None = 0,
        Error = 1,
        ErrorMessage = Error
    }

    public class SolreraMessage
    {
        public MessageType type { get; set; }

        public string text { get; set; }
    }

    public class SolreraResult
    {
        public SolreraResult()
        {
            // The constructor fills message, so a new result has an empty message rather than
            // null.
            message = new SolreraMessage();
        }

        public object data { get; set; }

        public bool success { get; set; }

        public SolreraMessage message { get; set; }
    }
}
