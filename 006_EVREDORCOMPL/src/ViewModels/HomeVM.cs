/*
 * View model for a help window that loads messages for the user from a message service, shows them
 * in a bound list, and opens any one of them in its own dialog that renders the message HTML. In
 * the constructor each command is wired to a private handler through RelayCommand. The loaders
 * fill MessagesColl in two ways: off the UI thread with a continuation, or by blocking through
 * AsyncHelpers.RunSync. Per-message state lives in AppDataSrv.Instance.AppStatus: a status entry
 * set to true keeps a message from being picked as the latest one, and an ignore list filters what
 * is listed. The status is saved to the AppStatus config path after each change made here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;

using System.Windows.Forms;

using EVREDOR.COM;
using EVREDOR.COM.PL;
using EVREDOR.COM.PL.Commands;
using EVREDOR.COM.PL.Views;
using EVREDOR.COM.PL.Models;
using EVREDOR.COM.PL.Services;
using EVREDOR.COM.Utils;

namespace EVREDOR.COM.PL.ViewModels
{
    public class HomeVM : BaseWorkSpaceVM
    {
        #region Commands
        /// <summary>
        /// Backing fields for the bound commands. Each is assigned once in InitCommands, and its
        /// can-execute check returns true, so every command is always enabled.
        /// </summary>
        ICommand _linkClickCmd;
        ICommand _setClientIdCmd;
        ICommand _readMessageCmd;
        ICommand _getMessagesCmd;
        ICommand _getLastMessageCmd;
        ICommand _ignoreMsgCmd;
        ICommand _getAllMessagesCmd;
        ICommand _closeCmd;
        ICommand _closeAndIgnoreMsgCmd;

        public ICommand LinkClickCmd
        {
            get { return _linkClickCmd; }
            set { _linkClickCmd = value; }
        }
        public bool LinkClick_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Opens the message's link with the shell, which launches the default browser. The link
        /// must parse as an absolute http or https URI; anything else returns without doing
        /// anything. The view count is updated only after the process starts, and any exception is
        /// swallowed, so a failed launch neither counts as a view nor reaches the UI.
        /// </summary>
        private void LinkClick(object paramString)
        {
            MessageToUserM msg = paramString as MessageToUserM;
            if (msg == null) return;
            // Open URL in Default Web Browser:
            try
            {
                if (!Uri.TryCreate(msg.LinkUri, UriKind.Absolute, out Uri linkUri) ||
                    (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps))
                    return;
                var startInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = linkUri.AbsoluteUri,
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(startInfo);
                UpdateMessageViews(msg);
            }
            catch (System.Exception)
            {
            }
        } // LinkClick

        public ICommand SetNewClientIdCmd
        {
            get { return _setClientIdCmd; }
            set { _setClientIdCmd = value; }
        }
        public bool SetNewClientId_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Replaces the client id with a new GUID string on the shared AppClient. The value is not
        /// saved here.
        /// </summary>
        private void SetNewClientId(object paramString)
        {
            AppDataSrv.Instance.AppClient.ClientUid = Guid.NewGuid().ToString();
        }

        public ICommand ReadMessageCmd
        {
            get { return _readMessageCmd; }
            set { _readMessageCmd = value; }
        }
        public bool ReadMessage_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Opens the clicked message in its own dialog. A parameter that is not a MessageToUserM
        /// shows an error text instead.
        /// </summary>
        private void ReadMessage(object paramString)
        {
            MessageToUserM msg = paramString as MessageToUserM;
            if (msg == null)
            {
                DlgSrv.ShowMessage($"message object is null: {paramString}");
            }
            else
            {
                ShowMessage(msg);
            }
        }

        public ICommand GetPublicMessagesCmd
        {
            get { return _getMessagesCmd; }
            set { _getMessagesCmd= value; }
        }
        public bool GetPublicMessages_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Queues the public message load on the host window's dispatcher at Background priority
        /// without opening the latest message. Invoke blocks until the queued work has run. The
        /// fetch itself then continues asynchronously inside UpdatePublicMessagesAsync(bool).
        /// </summary>
        private void GetMessagesAsync(object paramString)
        {
            try
            {
                var parent = GetParent();
                var ui_dispatcher = parent.AppHostView.Dispatcher;
                ui_dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                 {
                     UpdatePublicMessagesAsync(false);
                 }));
            }
            catch (System.Exception)
            {
            }
        }

        public ICommand GetAllMessagesCmd
        {
            get { return _getAllMessagesCmd; }
            set { _getAllMessagesCmd = value; }
        }
        public bool GetAllMessages_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Starts the unfiltered load of all messages. The list is replaced when the service call
        /// completes, not when this method returns.
        /// </summary>
        private void GetAllMessages(object paramString)
        {
            try
            {
                var parent = GetParent();
                var ui_dispatcher = parent.AppHostView.Dispatcher;
                UpdateAllMessagesAsync();
            }
            catch (System.Exception)
            {
            }
        }

        public ICommand GetAndShowLastMessageCmd
        {
            get { return _getLastMessageCmd; }
            set { _getLastMessageCmd = value; }
        }
        public bool GetAndShowLastMessage_CanExecute()
        {
            return true;
        }

        private void GetAndShowLastMessage(object paramString)
        {
            GetAndShowLastMessage();
        }

        public ICommand IgnoreMsgCmd
        {
            get { return _ignoreMsgCmd; }
            set { _ignoreMsgCmd = value; }
        }
        public bool IgnoreMsg_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Ignore Message
        /// </summary>
        /// <param name="paramString"></param>
        private void IgnoreMsg(object paramString)
        {
            // Removes the message from the visible list, adds it to the ignore list (with false as
            // the second argument), and saves the status at once, so the ignore survives a
            // restart.
            try
            {
                var parent = GetParent();

                var msg = paramString as MessageToUserM;
                MessagesColl.Remove(msg);

                // Add id to ignore list, store the ignor list and save the user settings
                AppDataSrv.Instance.AppStatus.AddIgnoreMessage(msg, false);
                AppDataSrv.Instance.SaveData<AppStatusM>(AppDataSrv.Instance.AppStatus, Consts.AppConfigPathes.AppStatus);
            }
            catch (System.Exception)
            {
            }
        }

        public ICommand CloseCmd
        {
            get { return _closeCmd; }
            set { _closeCmd = value; }
        }
        public bool Close_CanExecute()
        {
            return true;
        }
        /// <summary>
        /// When IsIgnoreCurrentMsgs is set, every message still listed is added to the ignore list
        /// and saved before the dialog closes. Otherwise the dialog just closes.
        /// </summary>
        private void Close(object o)
        {
            var parent = GetParent();
            if (IsIgnoreCurrentMsgs == true)
            {
                AppDataSrv.Instance.AppStatus.AddIgnoreMessages(MessagesColl.ToList());
                AppDataSrv.Instance.SaveData<AppStatusM>(AppDataSrv.Instance.AppStatus, Consts.AppConfigPathes.AppStatus);
            }
            parent.DialogHostView.Close();
        }

        public ICommand CloseAndIgnoreMsgCmd
        {
            get { return _closeAndIgnoreMsgCmd; }
            set { _closeAndIgnoreMsgCmd = value; }
        }
        public bool CloseAndIgnoreMsg_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Close and Ignore Message
        /// </summary>
        /// <param name="paramString"></param>
        private void CloseAndIgnoreMsg(object paramString)
        {
            // Does the same as Close with IsIgnoreCurrentMsgs set: it ignores and saves every
            // listed message whatever the checkbox state, then closes the dialog.
            var parent = GetParent();
            AppDataSrv.Instance.AppStatus.AddIgnoreMessages(MessagesColl.ToList());
            AppDataSrv.Instance.SaveData<AppStatusM>(AppDataSrv.Instance.AppStatus, Consts.AppConfigPathes.AppStatus);
            parent.DialogHostView.Close();
        }

        #endregion

        #region Props
        private bool _isIgnoreCurrentMsgs = false;
        /// <summary>
        /// Bound to the "ignore current messages" choice that Close reads. It raises a change
        /// notification only when the value actually changes.
        /// </summary>
        public bool IsIgnoreCurrentMsgs
        {
            get { return _isIgnoreCurrentMsgs; }
            set
            {
                if (_isIgnoreCurrentMsgs != value)
                {
                    _isIgnoreCurrentMsgs = value;
                    Notify(nameof(IsIgnoreCurrentMsgs));
                }
            }
        }

        private ObservableCollection<MessageToUserM> _messagesColl = new ObservableCollection<MessageToUserM>();
        /// <summary>
        /// The list shown in the view. The loaders replace the whole collection instead of editing
        /// it, and the setter's notification makes the bindings switch to the new instance.
        /// IgnoreMsg is the exception: it removes one item in place, which ObservableCollection
        /// reports by itself.
        /// </summary>
        public ObservableCollection<MessageToUserM> MessagesColl
        {
            get 
            {
                return _messagesColl; 
            }
            set
            {
                if (_messagesColl != value)
                {
                    _messagesColl = value;
                    Notify(nameof(MessagesColl));
                }
            }
        }

        private string _debugMsg = string.Empty;
        public string DebugMsg
        {
            get
            {
                return _debugMsg;
            }
            set
            {
                if (_debugMsg != value)
                {
                    _debugMsg = value;
                    Notify(nameof(DebugMsg));
                }
            }
        }

        
        #endregion

        #region Constructors and Init
        /// <summary>
        /// Passes the window title to the base workspace and builds the commands, so every command
        /// property is non-null once construction finishes.
        /// </summary>
        public HomeVM() : base("EVREDOR.COM Help")
        {
            InitCommands();
        }

        /// <summary>
        /// Sets the dialog host to 650 wide by 600 high. It needs a parent with a DialogHostView;
        /// if that lookup fails, the exception is swallowed and the size stays as it was.
        /// </summary>
        public void SetHostWindowHeight()
        {
            try
            {
                var parent = GetParent();
                var f = parent.DialogHostView;
                f.Height = 600;
                f.Width = 650;
            }
            catch (System.Exception)
            {
            }
        }

        private void InitCommands()
        {
            _getAllMessagesCmd = new RelayCommand(GetAllMessages, o => GetAllMessages_CanExecute());
            _setClientIdCmd = new RelayCommand(SetNewClientId, o => SetNewClientId_CanExecute());
            _getMessagesCmd = new RelayCommand(GetMessagesAsync, o => GetPublicMessages_CanExecute());
            _readMessageCmd = new RelayCommand(ReadMessage, o => ReadMessage_CanExecute());
            _getLastMessageCmd = new RelayCommand(GetAndShowLastMessage, o => GetAndShowLastMessage_CanExecute());
            _linkClickCmd = new RelayCommand(LinkClick, o => LinkClick_CanExecute());
            _ignoreMsgCmd = new RelayCommand(IgnoreMsg, o => IgnoreMsg_CanExecute());
            _closeCmd = new RelayCommand(Close, o => Close_CanExecute());
            _closeAndIgnoreMsgCmd = new RelayCommand(CloseAndIgnoreMsg, o => CloseAndIgnoreMsg_CanExecute());
        }
        #endregion

        #region Methods

        /// <summary>
        /// Show the last message
        /// </summary>
        public void GetAndShowLastMessage()
        {
            // Same path as GetMessagesAsync but passes true, so once the list arrives the newest
            // message the user has not dismissed is opened automatically.
            try
            {
                var parent = GetParent();
                var ui_dispatcher = parent.AppHostView.Dispatcher;

                ui_dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    UpdatePublicMessagesAsync(true);
                }));
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Picks the message to open on startup. A message qualifies when it has no status entry or
        /// its entry is false; entries set to true come from "do not show again". The candidates
        /// are sorted by ModifiedDateAndTime, newest first, and the first one wins. Example: A has
        /// status false, B has status true, and C has no entry and was modified after A. A and C
        /// qualify and C is returned. If nothing qualifies the result is null. A missing status
        /// dictionary is created first, so the lookups cannot hit null.
        /// </summary>
        private MessageToUserM GetLastMsgAndShow(AppStatusM appStatus, List<MessageToUserM> msgColl)
        {
            MessageToUserM lastMsg = null;
            var msgsNotGivenColl = new List<MessageToUserM>();
            var msgsColl = new List<MessageToUserM>();
            //Filter by AppStatus
            if (appStatus.MessagesStatus == null)
                appStatus.MessagesStatus = new Dictionary<string, bool>();

            foreach (MessageToUserM msg in msgColl)
            {
                if(appStatus.MessagesStatus.ContainsKey(msg.Uid))
                {
                    if (appStatus.MessagesStatus[msg.Uid] == false)
                        msgsNotGivenColl.Add(msg);
                }
                else
                {
                    msgsNotGivenColl.Add(msg);
                }
            }
            //Sort by last message
            msgsColl = msgsNotGivenColl.OrderByDescending(x => x.ModifiedDateAndTime).ToList();
            //Get last msg
            if (msgsColl.Count > 0)
                lastMsg = msgsColl.First();
            
            return lastMsg;
        }

        /// <summary>
        /// Records a view for the message, then builds the message view and its window VM and hosts
        /// them in a WinForms dialog. The closing handler is hooked before the dialog is shown, so
        /// the "do not show again" choice is read when the dialog closes. The dialog is shown
        /// modeless, so this method returns at once.
        /// </summary>
        public void ShowMessage(MessageToUserM messageToUser)
        {
            UpdateMessageViews(messageToUser);
            var messageToUserView = new MessageToUserView();
            var mtuWinVM = new MessageToUserWindowVM();
            messageToUserView.DataContext = mtuWinVM;

            WinFormDialogHost dialogHost = new WinFormDialogHost();
            dialogHost.Host1.Child = messageToUserView;

            dialogHost.FormClosing += OnDialogHostClosing;
            mtuWinVM.DialogHostView = dialogHost;
            mtuWinVM.MessageObj = messageToUser;
            dialogHost.Text = messageToUser.Title;
            mtuWinVM.WindowTitle = messageToUser.Title;
            mtuWinVM.DisplayHTML = messageToUser.Content ?? string.Empty;
            // The flag is false only while the HTML is loaded directly into WB_Browser and is set
            // to true right after. Whatever reads it sees false for that first content load and
            // true for any navigation that follows.
            mtuWinVM.IsUseDefaultBrowserToNavigate = false;
            NavigateFix(messageToUserView);
            mtuWinVM.IsUseDefaultBrowserToNavigate = true;

            HostVM parent = GetParent();
            parent.HostApplication.ShowModelessDialog(dialogHost);

        }

        /// <summary>
        /// Loads the window VM's DisplayHTML into the embedded browser as a string rather than as a
        /// file or URI. ShowMessage sets that HTML to an empty string when the message has no
        /// content.
        /// </summary>
        private void NavigateFix(MessageToUserView msgContent)
        {
            string msgUri = Directory.GetCurrentDirectory();
            msgContent.WB_Browser.NavigateToString((msgContent.DataContext as MessageToUserWindowVM).DisplayHTML);
        }

        /// <summary>
        /// Runs when a message dialog closes. It recovers the message through the hosted view's
        /// DataContext. If the user ticked "do not show again", the message's status entry is set
        /// to true, or added as true, and saved, which keeps GetLastMsgAndShow from picking it
        /// again.
        /// </summary>
        private void OnDialogHostClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            WinFormDialogHost dialogHost = sender as WinFormDialogHost;
            System.Windows.Controls.UserControl msgContent = (System.Windows.Controls.UserControl)dialogHost.Host1.Child as MessageToUserView;
            var mtuWinVM = msgContent.DataContext as MessageToUserWindowVM;
            MessageToUserM messageToUser = mtuWinVM.MessageObj;
            if (mtuWinVM.IsDoNotShowAgain == true)
            {
                HostVM parent = GetParent();
                //add to not given messages
                // find the message status if exsists and uppdatde else will add the message with status true 
                var keyValuePair = AppDataSrv.Instance.AppStatus.MessagesStatus.Where(x => ((KeyValuePair<string, bool>)x).Key.CompareTo(messageToUser.Uid) == 0);
                if (keyValuePair.Count() > 0)
                {
                    AppDataSrv.Instance.AppStatus.MessagesStatus[messageToUser.Uid] = true;
                }
                else
                {
                    AppDataSrv.Instance.AppStatus.MessagesStatus.Add(messageToUser.Uid, true);
                }
                AppDataSrv.Instance.SaveData<AppStatusM>(AppDataSrv.Instance.AppStatus, Consts.AppConfigPathes.AppStatus);
            }
        }

        /// <summary>
        /// Runs the service call on the thread pool. The awaiter continuation captures the current
        /// context, so when this starts on the UI thread the collection is replaced on the UI
        /// thread. A null result leaves the current list as it is. This path does not filter by the
        /// ignore list.
        /// </summary>
        private void UpdateAllMessagesAsync()
        {
            HostVM parent = GetParent();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var t = Task.Run(() => parent.Msg2UserService.GetAllMessagesAsync());
            t.GetAwaiter().OnCompleted(() =>
            {
                var msgList = t.Result;
                if (msgList != null)
                    MessagesColl = new ObservableCollection<MessageToUserM>(msgList);
                sw.Stop();
            });
        }

        /// <summary>
        /// Blocking version. It waits on the service through RunSync, then shows either every
        /// message or, by default, only those that pass the ignore-list filter.
        /// </summary>
        public void UpdateAllMessages(bool noFilter = false)
        {
            List<MessageToUserM> allMsgColl = AsyncHelpers.RunSync<List<MessageToUserM>>(async () =>
                    await Msg2UserSrv.Instance.GetAllMessagesAsync());
            if(noFilter)
                MessagesColl = new ObservableCollection<MessageToUserM>(allMsgColl);
            else
                MessagesColl = new ObservableCollection<MessageToUserM>(FilterByFileAndUserIgnoreList(allMsgColl));
        }

        /// <summary>
        /// Fetches public messages without blocking and replaces the list with the unfiltered
        /// result when the call completes. With showLastMessage true it then opens the newest
        /// message the user has not dismissed, if there is one. A null result skips both the list
        /// update and the popup.
        /// </summary>
        public void UpdatePublicMessagesAsync(bool showLastMessage = true)
        {
            HostVM parent = GetParent();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var t = Task.Run(() => parent.Msg2UserService.GetPublicMessagesAsync());
            t.GetAwaiter().OnCompleted(() =>
            {
                var msgList = t.Result;
                if (msgList != null)
                {
                    MessagesColl = new ObservableCollection<MessageToUserM>(msgList);
                    if (showLastMessage == true)
                    {
                        var msg = GetLastMsgAndShow(AppDataSrv.Instance.AppStatus, msgList);
                        if (msg != null)
                        {
                            ShowMessage(msg);
                        }
                    }
                }
                sw.Stop();
            });
        } // UpdatePublicMessagesAsync

        /// <summary>
        /// Blocking public-message load. Like UpdateAllMessages, noFilter decides whether the
        /// ignore list is applied.
        /// </summary>
        public void UpdatePublicMessages(bool noFilter = false)
        {
            List<MessageToUserM> publicMsgColl = AsyncHelpers.RunSync<List<MessageToUserM>>(async () =>
                    await Msg2UserSrv.Instance.GetPublicMessagesAsync());
            if (noFilter)
                MessagesColl = new ObservableCollection<MessageToUserM>(publicMsgColl);
            else
                MessagesColl = new ObservableCollection<MessageToUserM>(FilterByFileAndUserIgnoreList(publicMsgColl));
        }

        /// <summary>
        /// Common method: Filter by ignor list - as it is both for All and public messages
        /// </summary>
        /// <param name="msgToUserColl"></param>
        /// <returns></returns>
        private List<MessageToUserM> FilterByFileAndUserIgnoreList(List<MessageToUserM> msgToUserColl)
        {
            List<MessageToUserM> filterdMsgList = new List<MessageToUserM>();

            HostVM parent = GetParent();
            filterdMsgList = AppDataSrv.Instance.AppStatus.FilterByIgnoreList(msgToUserColl);
            AppDataSrv.Instance.SaveData<AppStatusM>(AppDataSrv.Instance.AppStatus, Consts.AppConfigPathes.AppStatus);
            return filterdMsgList;
        } // FilterByFileAndUserIgnoreList
        
        /// <summary>
        /// Reports only what the last load left in MessagesColl. It does not fetch anything, so it
        /// returns false until a loader has filled the list.
        /// </summary>
        public bool IsHasPublicMessagesToShow()
        {
            if(MessagesColl.Count() > 0) return true;
            else return false;
        }

        /// <summary>
        /// A call written as UpdatePublicMessagesAsync() binds to this overload, not to the bool
        /// overload with its default, so this is the version that blocks. It applies the
        /// ignore-list filter but does not save the status afterwards. A null service result
        /// returns early and leaves the current list unchanged.
        /// </summary>
        public void UpdatePublicMessagesAsync()
        {
            HostVM parent = GetParent();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            List<MessageToUserM> allMessagesColl = AsyncHelpers.RunSync<List<MessageToUserM>>(async () =>
                    await Msg2UserSrv.Instance.GetPublicMessagesAsync());
            if(allMessagesColl == null) return;
            var filterdMsgList = AppDataSrv.Instance.AppStatus.FilterByIgnoreList(allMessagesColl);
            MessagesColl = new ObservableCollection<MessageToUserM>(filterdMsgList);
            sw.Stop();
        }

        /// <summary>
        /// Reports a view of the message to the service by its Id and blocks until the service
        /// returns the success flag. LinkClick and ShowMessage both call this, and neither uses the
        /// returned flag.
        /// </summary>
        public bool UpdateMessageViews(MessageToUserM message)
        {
            bool isOk = AsyncHelpers.RunSync<bool>(async () =>
                await Msg2UserSrv.Instance.UpdateMessageViews(message.Id));
            return isOk;
        }
        #endregion
    }
}
