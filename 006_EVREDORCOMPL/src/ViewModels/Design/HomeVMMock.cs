/*
 * A view model whose relay commands are wired in the constructor and routed to handlers that work
 * against the parent HostVM and the shared AppDataSrv, Msg2UserSrv and LogSrv singletons. Showing
 * a message first records a view with the message service, then hosts a MessageToUserView inside a
 * WinForms dialog handed to the host application. When that dialog, or the older WPF window,
 * closes with the do-not-show-again option set, the message Uid is marked true in
 * AppStatus.MessagesStatus and the status is saved. The filtering helpers keep only messages not
 * marked true in that dictionary, newest modification first. MessageToUserMMock supplies fixed
 * sample values for bindings.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using EVREDOR.COM.PL.Commands;
using System.Windows.Controls;
using EVREDOR.COM.PL.Services;
using AutoMapper;
using EVREDOR.COM.PL.Models;
using System.Linq;
using EVREDOR.COM.Utils;
using EVREDOR.COM.PL.Views;
using System.Web;
using System.Reflection;
using System.Windows.Threading;
using EVREDOR.COM.PL.Utils;
using System.IO;
using EVREDOR.COM;
using System.Windows.Forms.Integration;
using System.Windows.Forms;

namespace EVREDOR.COM.PL.ViewModels.Design
{
    /// <summary>
    /// Every command's CanExecute returns true, so bound controls stay enabled; the commands exist
    /// only after intiCommands has run in the constructor.
    /// </summary>
    public class HomeVMMock : BaseWorkSpaceVM
    {

        #region Constructors

        public HomeVMMock() : base(nameof(HomeVMMock))
        {
            // Commands are created here because their property setters raise no change
            // notification, so a command assigned after the view has bound would not reach it.
            intiCommands();
        }

        #endregion Constructors

        #region Properties

        #region MessagesColl
        /// <summary>
        /// Starts as an empty collection. The setter compares references, so it notifies only when
        /// a different collection instance is assigned; item changes are reported by the
        /// ObservableCollection itself.
        /// </summary>
        ObservableCollection<MessageToUserMMock> _MessagesColl = new ObservableCollection<MessageToUserMMock>();
        public ObservableCollection<MessageToUserMMock> MessagesColl
        {
            get
            {
                return _MessagesColl;
            }
            set
            {
                if (_MessagesColl == value)
                {
                    return;
                }
                _MessagesColl = value;
                Notify(nameof(MessagesColl));
            }
        }
        #endregion

        #region DebugMsg
        /// <summary>
        /// Starts empty rather than null and uses the same compare-then-Notify pattern as
        /// MessagesColl.
        /// </summary>
        string _DebugMsg = string.Empty;
        public string DebugMsg
        {
            get
            {
                return _DebugMsg;
            }
            set
            {
                if (_DebugMsg == value)
                {
                    return;
                }
                _DebugMsg = value;
                Notify(nameof(DebugMsg));
            }
        }
        #endregion

        #endregion Properties


        #region Commands Logic

        #region GetAllMessageCmd
        /// <summary>
        /// The command properties have plain setters with no change notification.
        /// </summary>
        ICommand _GetAllMessagesCmd;
        public ICommand GetAllMessagesCmd
        {
            get
            {
                return _GetAllMessagesCmd;
            }
            set { _GetAllMessagesCmd = value; }
        }
        public bool GetAllMessages_CanExecute()
        {
            return true;
        }
        #endregion

        #region IgnoreMsgCmd
        ICommand _IgnoreMsgCmd;
        public ICommand IgnoreMsgCmd
        {
            get
            {
                return _IgnoreMsgCmd;
            }
            set { _IgnoreMsgCmd = value; }
        }
        public bool IgnoreMsg_CanExecute()
        {
            return true;
        }
        #endregion

        #region CloseCmd
        ICommand _CloseCmd;
        public ICommand CloseCmd
        {
            get
            {
                return _CloseCmd;
            }
            set { _CloseCmd = value; }
        }
        public bool Close_CanExecute()
        {
            return true;
        }
        #endregion

        #region CloseAndIgnoreMsgCmd
        ICommand _CloseAndIgnoreMsgCmd;
        public ICommand CloseAndIgnoreMsgCmd
        {
            get
            {
                return _CloseAndIgnoreMsgCmd;
            }
            set { _CloseAndIgnoreMsgCmd = value; }
        }
        public bool CloseAndIgnoreMsg_CanExecute()
        {
            return true;
        }
        #endregion

        #region GetAndShowLastMessageCmd
        ICommand _GetAndShowLastMessageCmd;
        public ICommand GetAndShowLastMessageCmd
        {
            get
            {
                return _GetAndShowLastMessageCmd;
            }
            set { _GetAndShowLastMessageCmd = value; }
        }
        public bool GetAndShowLastMessage_CanExecute()
        {
            return true;
        }
        #endregion

        #region GetMoreMessagesCmd
        ICommand _GetPublicMessagesCmd;
        public ICommand GetPublicMessagesCmd
        {
            get
            {
                return _GetPublicMessagesCmd;
            }
            set { _GetPublicMessagesCmd = value; }
        }
        public bool GetPublicMessages_CanExecute()
        {
            return true;
        }
        #endregion

        #region SetNewClientIdCmd
        ICommand _SetNewClientIdCmd;
        public ICommand SetNewClientIdCmd
        {
            get
            {
                return _SetNewClientIdCmd;
            }
            set { _SetNewClientIdCmd = value; }
        }
        public bool SetNewClientId_CanExecute()
        {
            return true;
        }
        #endregion

        #region ReadMessageCmd
        ICommand _ReadMessageCmd;
        public ICommand ReadMessageCmd
        {
            get
            {
                return _ReadMessageCmd;
            }
            set { _ReadMessageCmd = value; }
        }
        public bool ReadMessage_CanExecute()
        {
            return true;
        }
        #endregion

        #region LinkClickCmd
        ICommand _LinkClickCmd;
        public ICommand LinkClickCmd
        {
            get
            {
                return _LinkClickCmd;
            }
            set { _LinkClickCmd = value; }
        }
        public bool LinkClick_CanExecute()
        {
            return true;
        }
        #endregion


        #region Write Functions
        /// <summary>
        /// Each command pairs a handler with a CanExecute lambda that ignores the command parameter
        /// and defers to the matching _CanExecute method.
        /// </summary>
        private void intiCommands()
        {
            GetAllMessagesCmd = new RelayCommand(GetAllMessages, o => GetAllMessages_CanExecute());
            SetNewClientIdCmd = new RelayCommand(SetNewClientId, o => SetNewClientId_CanExecute());
            GetPublicMessagesCmd = new RelayCommand(GetPublicMessages, o => GetPublicMessages_CanExecute());
            ReadMessageCmd = new RelayCommand(ReadMessage, o => ReadMessage_CanExecute());
            GetAndShowLastMessageCmd = new RelayCommand(GetAndShowLastMessage, o => GetAndShowLastMessage_CanExecute());
            LinkClickCmd = new RelayCommand(LinkClick, o => LinkClick_CanExecute());
            IgnoreMsgCmd = new RelayCommand(IgnoreMsg, o => IgnoreMsg_CanExecute());
            CloseAndIgnoreMsgCmd = new RelayCommand(CloseAndIgnoreMsg, o => CloseAndIgnoreMsg_CanExecute());
            CloseCmd = new RelayCommand(Close, o => Close_CanExecute());
        }
        /// <summary>
        /// Expects the command parameter to be a MessageToUserM; any other argument, including
        /// null, is ignored without logging.
        /// </summary>
        private void LinkClick(object arg)
        {
            MessageToUserM mToUserM = arg as MessageToUserM;
            if (mToUserM == null)
                return;

            try
            {
                // Only absolute http or https URIs pass. For example, a relative path or a file:
                // URI is logged as unsupported and nothing opens.
                if (!Uri.TryCreate(mToUserM.LinkUri, UriKind.Absolute, out Uri linkUri)
                    || (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps))
                {
                    LogSrv.Instance.Log.Error($"LinkClick unsupported link {mToUserM.LinkUri}");
                    return;
                }

                // UseShellExecute hands the URL to the shell, so the system's default handler for
                // web links opens it.
                ProcessStartInfo pi = new ProcessStartInfo
                {
                    FileName = linkUri.AbsoluteUri,
                    UseShellExecute = true
                };
                Process.Start(pi);
                // The view is recorded only after the process starts; if Process.Start throws,
                // this step is skipped and the catch only logs.
                UpdateMessageViews(mToUserM);
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Log.Error($"LinkClick { ex.Message}");
            }
        }
        /// <summary>
        /// Replaces the client identifier held in AppDataSrv with a new random GUID string; nothing
        /// in this method saves it.
        /// </summary>
        private void SetNewClientId(object arg)
        {
            AppDataSrv.Instance.AppClient.ClientUid = Guid.NewGuid().ToString();
        }
        /// <summary>
        /// Unlike LinkClick, a non-MessageToUserM argument produces a visible dialog that includes
        /// the argument's text.
        /// </summary>
        private void ReadMessage(object arg)
        {
            MessageToUserM messageToUserM = arg as MessageToUserM;
            if (messageToUserM == null)
            {
                DlgSrv.ShowMessage($"ReadMessage: arg as MessageToUserM  is null  arg {arg?.ToString()}");
                return;
            }
            ShowMessage(messageToUserM);
        }
        private void GetPublicMessages(object arg)
        {
            try
            {
                // If the parent is not a HostVM, host is null and the next line throws; the catch
                // turns that into a dialog plus a log entry.
                HostVM host = GetParent() as HostVM;
                Dispatcher viewDispatcher = host.AppHostView.Dispatcher;
                // Invoke is synchronous, so the calling thread waits until the dispatcher has run
                // the refresh at Background priority. Passing false asks the refresh not to show
                // the last message.
                viewDispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    UpdatePublicMessagesAsync(false);
                }));
            }
            catch (Exception ex)
            {
                DlgSrv.ShowMessage(ex.Message);
                LogSrv.Instance.Log.Error($"{ex.Message}");
            }
        }
        private void GetAllMessages(object arg)
        {
            try
            {
                HostVM host = GetParent() as HostVM;
                Dispatcher viewDispatcher = host.AppHostView.Dispatcher;
                // Any exception from this block, including a parent that is not a HostVM, is only
                // logged; no dialog is shown.
                GetAllMessages();
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Log.Error($"{ex.Message}");
            }
        }
        /// <summary>
        /// Delegates to the public overload, which does the dispatcher call and the logging.
        /// </summary>
        private void GetAndShowLastMessage(object arg)
        {
            GetAndShowLastMessage();
        }
        private void IgnoreMsg(object arg)
        {
            try
            {
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Log.Error($"IgnoreMsg { ex.Message}");
            }
        }
        /// <summary>
        /// Requires the parent to be a HostVM with a DialogHostView set; nothing catches the
        /// exception if either is absent.
        /// </summary>
        private void Close(object o)
        {
            HostVM host = GetParent() as HostVM;
            host.DialogHostView.Close();

        }
        private void CloseAndIgnoreMsg(object o)
        {
        }
        #endregion

        #endregion Commands Logic

        #region Public APIs
        /// <summary>
        /// Follows the same dispatcher path as GetPublicMessages but passes true, so the refresh
        /// also shows the last message; failures are only logged.
        /// </summary>
        public void GetAndShowLastMessage()
        {
            try
            {
                HostVM host = GetParent() as HostVM;
                Dispatcher viewDispatcher = host.AppHostView.Dispatcher;
                viewDispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    UpdatePublicMessagesAsync(true);
                }));
            }
            catch (Exception ex)
            {
                LogSrv.Instance.Log.Error($"{ex.Message}");
            }
        }

        /// <summary>
        /// Picks the newest message the user has not suppressed. A message qualifies when its Uid
        /// is absent from MessagesStatus or mapped to false. Example: status {A: true, B: false}
        /// with messages A at 10:00, B at 09:00 and C at 11:00 gives candidates B and C, and C is
        /// returned. Returns null when nothing qualifies or the list is empty.
        /// </summary>
        MessageToUserM GetLastMessage(AppSettingsM appStatus, List<MessageToUserM> messagesList)
        {
            MessageToUserM ret = null;

            List<MessageToUserM> msgsStep1 = new List<MessageToUserM>();
            List<MessageToUserM> msgsStep2 = new List<MessageToUserM>();
            // A null dictionary is replaced on the passed settings object itself, so the caller's
            // AppSettingsM keeps the new empty dictionary.
            if (appStatus.MessagesStatus == null)
                appStatus.MessagesStatus = new Dictionary<string, bool>();


            foreach (MessageToUserM msg in messagesList)
            {
                if (appStatus.MessagesStatus.ContainsKey(msg.Uid))
                {
                    if (appStatus.MessagesStatus[msg.Uid] == false)
                        msgsStep1.Add(msg);
                }
                else
                {
                    msgsStep1.Add(msg);
                }
            }
            // Messages with equal ModifiedDateAndTime keep their input order, because
            // OrderByDescending is a stable sort.
            msgsStep2 = msgsStep1.OrderByDescending(x => x.ModifiedDateAndTime).ToList();
            if (msgsStep2.Count > 0)
                ret = msgsStep2.First();

            return ret;
        }
        /// <summary>
        /// Uses the same filter as GetLastMessage but returns every qualifying message, newest
        /// first; an empty input gives an empty list.
        /// </summary>
        List<MessageToUserM> GetFilteredList(AppSettingsM appStatus, List<MessageToUserM> messagesList)
        {
            MessageToUserM ret = null;

            List<MessageToUserM> msgsStep1 = new List<MessageToUserM>();
            List<MessageToUserM> msgsStep2 = new List<MessageToUserM>();

            if (appStatus.MessagesStatus == null)
                appStatus.MessagesStatus = new Dictionary<string, bool>();

            foreach (MessageToUserM msg in messagesList)
            {
                if (appStatus.MessagesStatus.ContainsKey(msg.Uid))
                {
                    if (appStatus.MessagesStatus[msg.Uid] == false)
                        msgsStep1.Add(msg);
                }
                else
                {
                    msgsStep1.Add(msg);
                }
            }
            msgsStep2 = msgsStep1.OrderByDescending(x => x.ModifiedDateAndTime).ToList();
            return msgsStep2;
        }
        #region Show Message
        /// <summary>
        /// Records the view through the service before any UI is built, then hosts a
        /// MessageToUserView inside a WinFormDialogHost. The bool returned by UpdateMessageViews
        /// does not affect whether the dialog is shown.
        /// </summary>
        public void ShowMessage(MessageToUserM messageToUser)
        {
            UpdateMessageViews(messageToUser);

            MessageToUserWindowVM msgWinVm = new MessageToUserWindowVM();
            MessageToUserView msgWin = new MessageToUserView();
            msgWin.DataContext = msgWinVm;

            WinFormDialogHost dialogHost = new WinFormDialogHost();
            dialogHost.Host1.Child = msgWin;
            // The do-not-show-again choice is read back and persisted in FormClosing, so the
            // handler is attached before the dialog is handed to the host.
            dialogHost.FormClosing += DialogHost_FormClosing;

            msgWinVm.DialogHostView = dialogHost;
            msgWinVm.MessageObj = messageToUser;
            dialogHost.Text = messageToUser.Title;
            msgWinVm.WindowTitle = messageToUser.Title;
            // The browser-navigation flag is false only while MessageToUserViewInit runs, and true
            // by the time the dialog is shown.
            msgWinVm.IsUseDefaultBrowserToNavigate = false;

            MessageToUserViewInit(msgWin);
            msgWinVm.IsUseDefaultBrowserToNavigate = true;

            HostVM host = GetParent() as HostVM;

            host.HostApplication.ShowModelessDialog(dialogHost);
        }
        private void MessageToUserViewInit(MessageToUserView sender)
        {
            string s = Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// Walks back from the closing form to its data. The hosted child must be a
        /// MessageToUserView whose DataContext is a MessageToUserWindowVM, as ShowMessage sets up.
        /// When IsDoNotShowAgain is set, the message Uid is marked true and the whole AppStatus is
        /// saved. MessagesStatus must already be non-null here, because this handler does not
        /// create it.
        /// </summary>
        private void DialogHost_FormClosing(object sender, FormClosingEventArgs e)
        {
            WinFormDialogHost appForm = sender as WinFormDialogHost;
            MessageToUserView userView = appForm.Host1.Child as MessageToUserView;
            MessageToUserWindowVM msgWinVm = userView.DataContext as MessageToUserWindowVM;
            MessageToUserM messageToUser = msgWinVm.MessageObj;
            if (msgWinVm.IsDoNotShowAgain)
            {
                HostVM host = GetParent() as HostVM;
                // The Where/Count pair checks whether the Uid is already a key. If it is, the
                // indexer overwrites the value; otherwise Add inserts it, which avoids Add
                // throwing on a duplicate key.
                var items = AppDataSrv.Instance.AppStatus.MessagesStatus.Where(x => x.Key.CompareTo(messageToUser.Uid) == 0);
                if (items.Count() > 0)
                {
                    AppDataSrv.Instance.AppStatus.MessagesStatus[messageToUser.Uid] = true;
                }
                else
                {
                    AppDataSrv.Instance.AppStatus.MessagesStatus.Add(messageToUser.Uid, true);
                }

                // Saving happens only when the option is set; closing without it leaves both the
                // in-memory status and the stored data unchanged.
                AppDataSrv.Instance.SaveData(AppDataSrv.Instance.AppStatus, AppData.DataListNames.AppStatus);
            }
        }
        #endregion

        #region Show Message
        /// <summary>
        /// Shows a standalone MessageToUserWindow bound to the view model, with the content wrapped
        /// by AddHtmlToHtml. The closing choice is handled by MsgWin_Closing.
        /// </summary>
        public void ShowMessageOLD(MessageToUserM messageToUser)
        {
            UpdateMessageViews(messageToUser);

            MessageToUserWindowVM msgWinVm = new MessageToUserWindowVM();
            MessageToUserWindow msgWin = new MessageToUserWindow();
            MessageToUserView msgView = new MessageToUserView();
            WinFormDialogHost dialogHost = new WinFormDialogHost();
            dialogHost.Host1.Child = msgView;
            msgWin.DataContext = msgWinVm;
            msgWin.Closing += MsgWin_Closing;
            msgWinVm.MessageObj = messageToUser;

            msgWinVm.WindowTitle = messageToUser.Title;
            msgWinVm.IsUseDefaultBrowserToNavigate = true;
            // An empty result means the wrapping failed, so the raw message content is displayed
            // instead.
            string html = AddHtmlToHtml(messageToUser.Content);
            if (!string.IsNullOrEmpty(html))
                msgWinVm.DisplayHTML = html;
            else
                msgWinVm.DisplayHTML = messageToUser.Content;

            msgWin.Show();
        }
        /// <summary>
        /// Reads the embedded HTML template by manifest resource name. If the resource is not
        /// found, the stream is null, the StreamReader constructor throws, and the exception
        /// propagates to the caller.
        /// </summary>
        private string GetHtmlContentFromResource()
        {
            string sampleHtml = string.Empty;
            Assembly theAssembly = Assembly.GetExecutingAssembly();
            string resourceName = @"EVREDOR.COM.PL.Resources.EVREDOR.COM.Html.ErrorPage.html";
            using (Stream stream = theAssembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                sampleHtml = reader.ReadToEnd();
            }
            return sampleHtml;
        }
        /// <summary>
        /// Wraps inputHtml in an html element with dir="rtl" and places it where the template holds
        /// the {InsertHtmlCode} marker. Example: the template
        /// &lt;body&gt;{InsertHtmlCode}&lt;/body&gt; with input &lt;p&gt;x&lt;/p&gt; gives
        /// &lt;body&gt;&lt;html dir="rtl"&gt;&lt;p&gt;x&lt;/p&gt;&lt;/html&gt;&lt;/body&gt;. A
        /// template without the marker returns the input unchanged, and any exception, such as a
        /// resource that cannot be found, yields an empty string.
        /// </summary>
        private string AddHtmlToHtml(string inputHtml)
        {
            string ret = string.Empty;
            try
            {
                string codeHtml = GetHtmlContentFromResource();
                if (codeHtml.Contains(@"{InsertHtmlCode}"))
                {
                    ret = codeHtml.Replace(@"{InsertHtmlCode}", $"<html dir=\"rtl\">{inputHtml}</html>");
                }
                else
                {
                    ret = inputHtml;
                }
            }
            catch
            {

            }
            return ret;
        }
        /// <summary>
        /// Applies the same persistence rule as DialogHost_FormClosing, but for the WPF window,
        /// whose DataContext holds the view model directly.
        /// </summary>
        private void MsgWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            MessageToUserWindow appForm = sender as MessageToUserWindow;
            MessageToUserWindowVM msgWinVm = appForm.DataContext as MessageToUserWindowVM;
            MessageToUserM messageToUser = msgWinVm.MessageObj;
            if (msgWinVm.IsDoNotShowAgain)
            {
                HostVM host = GetParent() as HostVM;
                var items = AppDataSrv.Instance.AppStatus.MessagesStatus.Where(x => x.Key.CompareTo(messageToUser.Uid) == 0);
                if (items.Count() > 0)
                {
                    AppDataSrv.Instance.AppStatus.MessagesStatus[messageToUser.Uid] = true;
                }
                else
                {
                    AppDataSrv.Instance.AppStatus.MessagesStatus.Add(messageToUser.Uid, true);
                }

                AppDataSrv.Instance.SaveData(AppDataSrv.Instance.AppStatus, AppData.DataListNames.AppStatus);
            }
        }
        #endregion



        #region Routines




        #region GetAllMessages()
        private void GetAllMessages()
        {
        }
        #endregion

        #region UpdatePublicMessagesAsync
        public void UpdatePublicMessagesAsync(bool showLastMessage = true)
        {
        }
        /// <summary>
        /// Fetches public messages by blocking on the async service call. The result starts as true
        /// and turns false only when a non-null list has nothing left after
        /// AppStatus.FilterByIgnoreList. A null reply from the service therefore still reports that
        /// there are messages to show.
        /// </summary>
        public bool IsHasPublicMessagesToShow()
        {
            bool ret = true;
            HostVM host = GetParent() as HostVM;
            Stopwatch sw = Stopwatch.StartNew();
            var messagesList = AsyncHelpers.RunSync(() => Msg2UserSrv.Instance.GetPublicMessagesAsync());


            if (messagesList != null)
            {
                var filteredList = AppDataSrv.Instance.AppStatus.FilterByIgnoreList(messagesList);
                if (filteredList.Count() > 0)
                    ret = true;
                else
                    ret = false;

            }
            sw.Stop();
            return ret;
        }
        public void UpdatePublicMessagesAsync()
        {
        }
        #endregion

        /// <summary>
        /// Blocks on the async fetch and turns a null reply into an empty list, so callers can
        /// enumerate the result without a null check.
        /// </summary>
        private List<MessageToUserM> GetPubMessages()
        {
            var messagesList = AsyncHelpers.RunSync(() => Msg2UserSrv.Instance.GetPublicMessagesAsync());
            if (messagesList == null)
                return new List<MessageToUserM>();
            else
                return messagesList;

        }
        #region UpdateLocalMessage and UpdateMessageViews
        /// <summary>
        /// Blocks on the service call with the message Id and returns its bool unchanged; a null
        /// message makes the lambda throw inside RunSync.
        /// </summary>
        public bool UpdateMessageViews(MessageToUserM message)
        {
            bool ret = AsyncHelpers.RunSync(() => Msg2UserSrv.Instance.UpdateMessageViews(message.Id));
            return ret;
        }
        #endregion
        #endregion
        #endregion
    }




    /// <summary>
    /// Sample message model whose constructor fills every property, so bindings have data to show.
    /// Each setter raises a notification only when the value actually changes.
    /// </summary>
    public class MessageToUserMMock : BaseM
    {
        #region Properties

        #region ID
        int _Id;
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id == value)
                {
                    return;
                }
                _Id = value;
                // Id, Uid, Title, Content and the two timestamps notify with names from
                // DataM.DataMembersNames; IsPublic, ViewsCount, LinkText, LinkUri and IsLTR use
                // nameof instead.
                Notify(DataM.DataMembersNames.Id);
            }
        }
        #endregion
        #region Uid
        string _Uid;
        public string Uid
        {
            get
            {
                return _Uid;
            }
            set
            {
                if (_Uid == value)
                {
                    return;
                }
                _Uid = value;
                Notify(DataM.DataMembersNames.Uid);
            }
        }
        #endregion


        #region Title
        string _Title;
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (_Title == value)
                {
                    return;
                }
                _Title = value;
                Notify(DataM.DataMembersNames.Title);
            }
        }
        #endregion

        #region Content
        string _Content;
        public string Content
        {
            get
            {
                return _Content;
            }
            set
            {
                if (_Content == value)
                {
                    return;
                }
                _Content = value;
                Notify(DataM.DataMembersNames.Content);
            }
        }
        #endregion

        #region CreatedDateAndTime
        private DateTime _CreatedDateAndTime;
        public DateTime CreatedDateAndTime
        {
            get
            {
                return _CreatedDateAndTime;
            }
            set
            {
                if (_CreatedDateAndTime == value)
                {
                    return;
                }
                _CreatedDateAndTime = value;
                Notify(DataM.DataMembersNames.CreatedDateAndTime);

            }
        }

        #endregion

        #region ModifiedDateAndTime
        private DateTime _ModifiedDateAndTime;
        public DateTime ModifiedDateAndTime
        {
            get
            {
                return _ModifiedDateAndTime;
            }
            set
            {
                if (_ModifiedDateAndTime == value)
                {
                    return;
                }
                _ModifiedDateAndTime = value;
                Notify(DataM.DataMembersNames.ModifiedDateAndTime);
            }
        }

        #endregion

        #region IsPublic
        private bool _IsPublic;
        public bool IsPublic
        {
            get
            {
                return _IsPublic;
            }
            set
            {
                if (_IsPublic == value)
                {
                    return;
                }
                _IsPublic = value;
                Notify(nameof(IsPublic));
            }
        }

        #endregion

        #region ViewsCount
        private int _ViewsCount;
        public int ViewsCount
        {
            get
            {
                return _ViewsCount;
            }
            set
            {
                if (_ViewsCount == value)
                {
                    return;
                }
                _ViewsCount = value;
                Notify(nameof(ViewsCount));
            }
        }

        #endregion

        #region LinkText
        private string _LinkText;
        public string LinkText
        {
            get
            {
                return _LinkText;
            }
            set
            {
                if (_LinkText == value)
                {
                    return;
                }
                _LinkText = value;
                Notify(nameof(LinkText));
            }
        }

        #endregion
        #region LinkUri
        private string _LinkUri;
        public string LinkUri
        {
            get
            {
                return _LinkUri;
            }
            set
            {
                if (_LinkUri == value)
                {
                    return;
                }
                _LinkUri = value;
                Notify(nameof(LinkUri));
            }
        }

        #endregion

        #region IsLTR
        private bool _IsLTR;
        public bool IsLTR
        {
            get
            {
                return _IsLTR;
            }
            set
            {
                if (_IsLTR == value)
                {
                    return;
                }
                _IsLTR = value;
                Notify(nameof(IsLTR));
            }
        }

        #endregion

        #endregion Properties
        #region Constructors

        public MessageToUserMMock() : base()
        {
            init();
        }

        /// <summary>
        /// Each instance gets a fresh random Uid, and both timestamps are set to the local time at
        /// construction. All other fields get the same fixed values every time.
        /// </summary>
        private void init()
        {
            CreatedDateAndTime = DateTime.Now;
            ModifiedDateAndTime = DateTime.Now;
            Id = 999;
            Uid = Guid.NewGuid().ToString();
            IsPublic = true;
            ViewsCount = 2;
            IsLTR = false;
            LinkText = "LinkText";
            LinkUri = "https://www.sample-vendor.example/";
            Title = "Title Mock";
            Content = "Content Mock";
        }

        #endregion Constructors
    }
}
