/*
 * Messenger message whose only payload is a single string value.
 */
using GalaSoft.MvvmLight.Messaging;

namespace MPSimulator.Message
{
    public class ExceptionMessage : GenericMessage<string>
    {
        public ExceptionMessage(string content)
            : base(content)
        {
        }
    }
}
