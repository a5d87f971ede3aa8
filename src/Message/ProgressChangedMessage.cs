/*
 * Messenger message carrying progress event args whose item is a ReplayerLogMessage. The static
 * factories take a percentage and, except GetEmptyMessage, a text. They wrap the text as an info,
 * warning, error or fatal log message and always pass null as the third args value. The
 * constructors forward an optional sender and target to GenericMessage.
 */
using GalaSoft.MvvmLight.Messaging;
using MPReplay.Business;

namespace MPSimulator.Message
{
    public class ProgressChangedMessage : GenericMessage<ProgressChangedEventArgs<ReplayerLogMessage>>
    {
        /// <summary>
        /// The log message is null here, so receivers get only the percentage.
        /// </summary>
        public static ProgressChangedMessage GetEmptyMessage(int progressPercentage)
        {
            return new ProgressChangedMessage(new ProgressChangedEventArgs<ReplayerLogMessage>(progressPercentage,null, null));
        }

        public static ProgressChangedMessage GetInfoMessage(int progressPercentage, string message)
        {
            return new ProgressChangedMessage(new ProgressChangedEventArgs<ReplayerLogMessage>(progressPercentage, ReplayerLogMessage.GetInfoLogMessage(message), null));
        }

        public static ProgressChangedMessage GetWarningMessage(int progressPercentage, string message)
        {
            return new ProgressChangedMessage(new ProgressChangedEventArgs<ReplayerLogMessage>(progressPercentage, ReplayerLogMessage.GetWarningLogMessage(message), null));
        }

        public static ProgressChangedMessage GetErrorMessage(int progressPercentage, string message)
        {
            return new ProgressChangedMessage(new ProgressChangedEventArgs<ReplayerLogMessage>(progressPercentage, ReplayerLogMessage.GetErrorLogMessage(message), null));
        }

        public static ProgressChangedMessage GetFatalMessage(int progressPercentage, string message)
        {
            return new ProgressChangedMessage(new ProgressChangedEventArgs<ReplayerLogMessage>(progressPercentage, ReplayerLogMessage.GetFatalLogMessage(message), null));
        }


        public ProgressChangedMessage(ProgressChangedEventArgs<ReplayerLogMessage> content)
            : base(content)
        {
            
        }

        public ProgressChangedMessage(object sender, ProgressChangedEventArgs<ReplayerLogMessage> content)
            : base(sender,content)
        {
            
        }

        public ProgressChangedMessage(object sender, object target, ProgressChangedEventArgs<ReplayerLogMessage> content)
            : base(sender, target, content)
        {

        }
    }
}
