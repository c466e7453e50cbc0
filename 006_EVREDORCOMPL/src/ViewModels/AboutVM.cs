using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using EVREDOR.COM.PL.Models;
using EVREDOR.COM.PL.Commands;
using EVREDOR.COM.PL.Views;
using EVREDOR.COM.PL.Services;

namespace EVREDOR.COM.PL.ViewModels {
  /// <summary>
  /// About page workspace: shows program info from an embedded RTF resource and the installed setup
  /// versions.
  /// </summary>
  public class AboutVM : BaseWorkSpaceVM {
    private string _setupVersions;

    //--------------------------------------------
    // Properties
    public string SetupVersions { 
      get { 
        return _setupVersions; 
      } 
      set { 
        if (_setupVersions != value) {
          _setupVersions = value;
          Notify(nameof(SetupVersions));
        } 
      } 
    }

    public AboutVM() : base(Consts.C_ABOUT_WORKSPACES) {
      // Must stay last so the command exists only after the base constructor has run.
      InitializeWorkspaceView(); // Let it be last operator in constructor
    }

    //--------------------------------------------
    private void InitializeWorkspaceView() {
      _closeCmd = new RelayCommand(Close, o => Close_CanExecute());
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
      Close();
    }

    // Some help methods for SET -------------------
    private void Close() {
      HostVM hostVM = GetParent(); // WorkSpace object that created us
      hostVM.DialogHostView.Close();
    }

    /// <summary>
    /// Sizes the host form to 650 by 600; any failure, such as no parent or host form yet, is
    /// swallowed so the page still opens.
    /// </summary>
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

    // Some help methods for GET -------------------

    // Load and show ProgramInfo *.rtf
    public void LoadRtf(RichTextBox rtb) {
      // Properly load TextRange from .rtf resource
      //setup assembly where the resource is
      var _assembly = Assembly.GetExecutingAssembly();

      //construct manifest resource name
      string _fileName    = Consts.C_ABOUT_FILE_NAME;
      string _resPath     = Consts.C_ABOUT_FILE_PATH_IN_RESOURCES;
      // The manifest resource name is the resource path and file name joined with a dot; if the
      // name does not match, the stream is null.
      string _resCompName = _resPath + "." + _fileName;

      // load resource from .dll
      using (var _stream = _assembly.GetManifestResourceStream(_resCompName)) {
        // Selecting all first makes the loaded RTF replace the box's whole content instead of
        // inserting at the caret.
        rtb.SelectAll();
        rtb.Selection.Load(_stream, DataFormats.Rtf);
      }
    }

    // Load and show ALL Setup versions
    // There are 2 installers (for ver 3.x and ver 4.x) and we 
    // want 2 show 2 versons if they are installed
    public void LoadSetupVersions() {
      string vers = string.Empty;
      List<string> lst = new List<string>();
      // Both versions are read from the same section under different keys; an empty or missing
      // value leaves that line out.
      string v4 = getValFromReg(Consts.C_REG_SEC_INSTYPE4, Consts.C_INI_KEYW_INSTALL_VER);
      if (!string.IsNullOrEmpty(v4)) {
        string val = Consts.C_VER_PREICON_GENERAL_SHORT + " " + v4;
        lst.Add(val);
      }
      string v3 = getValFromReg(Consts.C_REG_SEC_INSTYPE4, Consts.C_INI_KEYW_INSTALL_VER_OLD);
      if (!string.IsNullOrEmpty(v3)) {
        string val = Consts.C_VER_PREICON_OLD + " " + v3;
        lst.Add(val);
      }

      // Concatenate all versions
      foreach (var v in lst) {
        // Compared by value, so a version string equal to the last one also gets no line break;
        // with both found the result is two lines, with none it is an empty string.
        if (lst.Last() != v)
          vers = vers + v + Environment.NewLine;
        else
          vers = vers + v;
      }
      SetupVersions = vers;
    }

    private string getValFromReg(string regSection, string regKeyWord) {
      string retVal = string.Empty;
      retVal = Services.INIIOSrv.Instance.GetInfo(regSection, regKeyWord);
      return retVal;
    }

  } // end of [AboutVM] class
} // end of [EVREDOR.COM.PL.ViewModels] namespace
