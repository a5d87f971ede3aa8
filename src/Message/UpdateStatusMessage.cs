/*
 * Messenger message carrying progress event args; the second constructor builds them from a
 * percentage and a log message, with null as the third value.
 */
using GalaSoft.MvvmLight.Messaging;
using MPReplay.Business;

namespace MPSimulator.Message
{
    public class UpdateStatusMessage : GenericMessage<ProgressChangedEventArgs<ReplayerLogMessage>>
    {
        public UpdateStatusMessage(ProgressChangedEventArgs<ReplayerLogMessage> content)
            : base(content)
        {
        }

        public UpdateStatusMessage(int progressPercentage, ReplayerLogMessage message)
            : base(new ProgressChangedEventArgs<ReplayerLogMessage>(progressPercentage, message, null))
        {
        }
    }
}
