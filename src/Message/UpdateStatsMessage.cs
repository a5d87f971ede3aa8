/*
 * Messenger message whose only payload is a single int value.
 */
using GalaSoft.MvvmLight.Messaging;

namespace MPSimulator.Message
{
    public class UpdateStatsMessage : GenericMessage<int>
    {
        public UpdateStatsMessage(int content)
            : base(content)
        {
        }
    }
}
