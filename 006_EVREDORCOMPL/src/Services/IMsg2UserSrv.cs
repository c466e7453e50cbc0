/*
 * Declares the message service contract: mapping business-layer messages into view models,
 * checking server reachability, fetching messages, and recording message views and client actions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EVREDOR.COM.BL;
using EVREDOR.COM.PL.Models;

namespace EVREDOR.COM.PL.Services
{
    public interface IMsg2UserSrv
    {
        public List<MessageToUserM> GetMessagesModels(List<EVREDOR.COM.BL.MessageToUser> messages);
        public MessageToUserM GetMessageModel(EVREDOR.COM.BL.MessageToUser message);
        public bool IsServerOnLine();
        public Task<bool> UpdateMessageViews(int msgId);

        public Task<List<MessageToUserM>> GetAllMessagesAsync();
        public Task<List<MessageToUserM>> GetPublicMessagesAsync();

        /// <summary>
        /// Unlike the other fetchers, this takes both identifiers as strings and returns the
        /// business type, not a view model.
        /// </summary>
        public Task<TCADMessage> GetMessage(string appUserId, string msgId);

        public Task CreateClientAction(string clientUid, string name);
        public Task CreateClientAction(AppClientM client, string name);
        public bool IsRvtFirstAppRun();
    }
}
