/*
 * Messenger message whose only payload is a single int value.
 */
using GalaSoft.MvvmLight.Messaging;

namespace MPSimulator.Message
{
    public class TotalReplayMessage : GenericMessage<int>
    {
        public TotalReplayMessage(int content)
            : base(content)
        {
        }
    }
}
