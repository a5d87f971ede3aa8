/*
 * Messenger message whose only payload is a single string value.
 */
using GalaSoft.MvvmLight.Messaging;

namespace MPSimulator.Message
{
    public class UpdateLogFileMessage : GenericMessage<string>
    {
        public UpdateLogFileMessage(string content)
            : base(content)
        {
        }
    }
}
