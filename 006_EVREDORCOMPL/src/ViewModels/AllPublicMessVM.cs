using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

using EVREDOR.COM.Utils;
using EVREDOR.COM.PL.Commands;
using EVREDOR.COM.PL.Views;

using EVREDOR.COM.PL.Models;
using EVREDOR.COM.PL.Services;

namespace EVREDOR.COM.PL.ViewModels {
  // Publick Message (for All Customers ) List
  public class AllPublicMessVM : BaseWorkSpaceVM {
    public ObservableCollection<MessageToUserM> MessagesColl { 
      get { return _messagesColl; } 
      set { 
        if (_messagesColl != value) { 
          _messagesColl = value; 
          Notify(nameof(MessagesColl)); 
        } 
      } 
    }
    private ObservableCollection<MessageToUserM> _messagesColl = new ObservableCollection<MessageToUserM>();

    // end of properties ----------------------------------

    public AllPublicMessVM() : base(Consts.C_ALL_PUBLIC_MESSAGES_WORKSPACES) {
      InitializeWorkspaceView(); // Let it be last operator in constructor
    }

    private void InitializeWorkspaceView() {
      _linkClickCmd = new RelayCommand(LinkClick, o => LinkClick_CanExecute());
      _closeCmd = new RelayCommand(Close, o => Close_CanExecute());
    }

    // LinkClickCmd property implementation -----------
    private ICommand _linkClickCmd;
    public ICommand LinkClickCmd {
      get { return _linkClickCmd; }
      set { _linkClickCmd = value; }
    }
    public bool LinkClick_CanExecute() {
      return true;
    }
    /// <summary>
    /// Expects the clicked MessageToUserM as the parameter; anything else is ignored.
    /// </summary>
    private void LinkClick(object o) {
      // assume that we use only 1 single Link per message
      // (if for some reasons this condition will be changed, it ewill be easy to realise the new condition)
      var message = o as MessageToUserM;
      if (message == null)
        return;

      // Only absolute http or https links are opened, so other schemes never reach the shell.
      if (!Uri.TryCreate(message.LinkUri, UriKind.Absolute, out Uri linkUri) ||
          (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps))
        return;

      try {
        // Open URL
        ProcessStartInfo sInfo = new ProcessStartInfo(linkUri.AbsoluteUri);
        // Shell execution is needed on .NET 8 for a URL to open in the default browser.
        sInfo.UseShellExecute = true;
        Process.Start(sInfo);
        // UPDATE (change Message Views Counter)
        // =====================================
        UpdateMessageViews(message);
      }
      catch (Exception ex) {
        // Do nothing
      }
    }

    // CloseCmd property implementation -----------
    private ICommand _closeCmd;
    public ICommand CloseCmd {
      get { return _closeCmd; }
      set { _closeCmd = value; }
    }
    public bool Close_CanExecute() {
      return true;
    }
    private void Close(object o) {
      HostVM hostVM = GetParent(); // WorkSpace object that created us
      hostVM.DialogHostView.Close();
    }

    // ----------------------------------

    // UPDATE (change Message Views Counter)
    public bool UpdateMessageViews(MessageToUserM message) {
      // Blocks on the async service call and returns its result; the message must not be null.
      var isUpdated = AsyncHelpers.RunSync<bool>(() => Msg2UserSrv.Instance.UpdateMessageViews(message.Id));
      return isUpdated;
    }

    public void UpdatePublicMessages(bool noFilter = false) {
      // Unless noFilter is set, messages pass through the ignore list before they are shown.
      var messages = AsyncHelpers.RunSync<List<MessageToUserM>>(() => Msg2UserSrv.Instance.GetPublicMessagesAsync());
      if (noFilter)
        MessagesColl = new ObservableCollection<MessageToUserM>(messages);
      else
        MessagesColl = new ObservableCollection<MessageToUserM>(getFilteredMessages(messages));
      }

    /// <summary>
    /// Same as UpdatePublicMessages but loads every message, not only public ones.
    /// </summary>
    public void UpdateAllMessages(bool noFilter = false) {
      var messages = AsyncHelpers.RunSync<List<MessageToUserM>>(() => Msg2UserSrv.Instance.GetAllMessagesAsync());
      if (noFilter)
        MessagesColl = new ObservableCollection<MessageToUserM>(messages);
      else
        MessagesColl = new ObservableCollection<MessageToUserM>(getFilteredMessages(messages));
    }

    // filter Messages by ignore List
    private List<MessageToUserM> getFilteredMessages(List<MessageToUserM> lst) {
      List<MessageToUserM> retList = new List<MessageToUserM>();
      HostVM hostVM = GetParent(); // WorkSpace object that created us
      // The filter is applied through the app status, which is then saved to the parameters file,
      // so every refresh writes that file.
      retList = AppDataSrv.Instance.AppStatus.FilterByIgnoreList(lst);
      AppDataSrv.Instance.SaveData<AppStatusM>(AppDataSrv.Instance.AppStatus, Consts.C_PARAMETERS_FILE_PATH);
      return retList;
    }

    //--------------------------------------------
    public bool IsHasPublicMessagesToShow() {
      // True only when at least one message remains after the last load and filtering.
      if (MessagesColl.Count() > 0)
        return true;
      else
        return false;
    }

    public void SetHostWindowHeight() {
      try {
        HostVM hostVM = GetParent(); // WorkSpace object that created us
        System.Windows.Forms.Form form = hostVM.DialogHostView;
        form.Height = 600;
        form.Width = 650;
      }
      catch (Exception ex) {
        // ignore it
      }
    }
  } // end of [AllPublicMessVM] class
} // end of [EVREDOR.COM.PL.ViewModels] namespace
