/*
 * Messenger message whose only payload is a single bool value.
 */
using GalaSoft.MvvmLight.Messaging;

namespace MPSimulator.Message
{
    public class EnableReplayMessage : GenericMessage<bool>
    {
        public EnableReplayMessage(bool content)
            : base(content)
        {

        }
    }
}
