using System.Collections.Generic;
using System.Linq;

namespace EVREDOR.COM.PL.Models
{
    /// <summary>
    /// The user's choices, saved as the status file.
    /// </summary>
    public class AppStatusM
    {
        public bool IsFirstUse { get; set; } = true;
        public bool IsIgnoreFutureMsg { get; set; }
        public bool IsCollectUsageData { get; set; }

        /// <summary>
        /// Message Uid of every ignored message; true means "do not show again" as well, so the
        /// newest message is never popped up for it.
        /// </summary>
        public Dictionary<string, bool> MessagesStatus { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        /// The messages whose Uid is not in the ignore list.
        /// </summary>
        public List<MessageToUserM> FilterByIgnoreList(List<MessageToUserM> messages)
        {
            return messages.Where(x => !MessagesStatus.ContainsKey(x.Uid)).ToList();
        }

        /// <summary>
        /// Adds the message to the ignore list; a "do not show again" already stored stays.
        /// </summary>
        public void AddIgnoreMessage(MessageToUserM message, bool isDoNotShowAgain)
        {
            MessagesStatus.TryGetValue(message.Uid, out bool wasDoNotShowAgain);
            MessagesStatus[message.Uid] = wasDoNotShowAgain || isDoNotShowAgain;
        }

        public void AddIgnoreMessages(List<MessageToUserM> messages)
        {
            messages.ForEach(x => AddIgnoreMessage(x, false));
        }
    }
}
