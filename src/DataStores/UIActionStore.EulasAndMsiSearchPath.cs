/*
 * Shows the license-agreement pages and the MSI search-path page on the background form's UI
 * thread. The Show... wrappers call BackgroundWindow.backgroundForm.Invoke with the matching
 * Async... method. They then unpack the returned AsyncShowDialogResult into an action result plus
 * an out string, turning a null result into Cancel. Each Async method shown stores its result in
 * LastDlgResult before returning. Accepted pages emit a command string of the form SetProperty
 * NAME="value". The search-path page also writes MsiSearchPath, and sometimes SearchPath, straight
 * into Globals.Properties.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Logging;


namespace torneTec.SetupGen.Bootstrapper.DataStores
{
  public partial class UIActionStore
  {

    /// <summary>
    /// Builds a license page whose starting state comes from PPCEULAACCEPTED. Only the exact string
    /// "1" counts as already accepted, so a missing or empty value opens the page on "No" with Next
    /// disabled.
    /// </summary>
    private AsyncShowDialogResult AsyncShowPPCEulaDialog(Object[] args)
    {
      AsyncShowDialogResult _ret = new AsyncShowDialogResult();
      string _acceptEula = Globals.Properties.GetProperty("PPCEULAACCEPTED");
      bool _accept = ("1" == _acceptEula);

      if (!CmdLineOptions.ClOptions.NoGui)
      {
        TornetecEulaDialog _dlg = new TornetecEulaDialog();

        _dlg.lblHeaderTitle.Text = "Microtec PowerPC C Compiler License Agreement";
        _dlg.lblHeaderText.Text = "Please read the following license agreement carefully.";

        // The radio buttons and Next mirror the stored acceptance. For example, "1" checks Yes and
        // enables Next, so a returning user can continue at once.
        _dlg.radioButtonAcceptNo.Checked = !_accept;
        _dlg.radioButtonAcceptYes.Checked = _accept;
        _dlg.btnNext.Enabled = _accept;

        // Focus goes to Cancel when not accepted because Next is disabled in that case and cannot
        // take focus.
        if (!_accept)
        {
          _dlg.btnCancel.Select();
        }
        else
        {
          _dlg.btnNext.Select();
        }

        // This placeholder stays visible whenever MsiSearchPath is empty or the license file is
        // not found there.
        _dlg.richTextBoxEula.Text = @"torneTec_EULA.txt";

        //pick EULA file from msi search path
        string _msiSearch = Globals.Properties.GetProperty("MsiSearchPath");

        // The license file is looked up only inside the MSI search path folder.
        if (string.Empty != _msiSearch)
        {
          string _ppceula = Filesystem.EndWithPathSeperator(_msiSearch) + "PPC_Compiler_License.txt";

          FileInfo _info = new FileInfo(_ppceula);
          if (_info.Exists)
          {
            // Loading as plain text replaces the placeholder with the file's contents.
            _dlg.richTextBoxEula.LoadFile(_info.FullName, RichTextBoxStreamType.PlainText);
          }
        }

        // Shown modally over the background form; the call returns the button the user chose.
        _ret.uiActionResult = UIAction.ShowUIDialogWithStdSize(_dlg, BackgroundWindow.backgroundForm);

        // Only Next produces a command string; for Back or Cancel uiResultString is not set here.
        if (UIAction.UIActionResult.Next == _ret.uiActionResult)
        {
          // Yields SetProperty PPCEULAACCEPTED="1", which the caller applies so later visits start
          // on Yes.
          _ret.uiResultString = string.Format("{0} {1}=\"{2}\"", "SetProperty", "PPCEULAACCEPTED", "1");
        }
      }
      else
      {
        // Without a GUI the license counts as passed, with an empty command, so no property is
        // changed.
        _ret.uiActionResult = UIAction.UIActionResult.Next;
        _ret.uiResultString = string.Empty;
      }

      // Saved so later code can read what this page returned.
      LastDlgResult = _ret;

      return _ret;
    }



    /// <summary>
    /// Invoke runs the Async method synchronously on the thread that owns backgroundForm, as
    /// WinForms controls require. It returns that method's result boxed as object. A null result is
    /// logged and reported as Cancel with an empty string.
    /// </summary>
    private UIAction.UIActionResult ShowFPGAEulaDialog(out string uiResultString, Object args)
    {
      object obj = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowFPGAEulaDialog), new object[] { args });

      if (null != obj)
      {
        AsyncShowDialogResult _ret = obj as AsyncShowDialogResult;
        uiResultString = _ret.uiResultString;

        return _ret.uiActionResult;
      }

      Log.Logger.Error("AsyncShowFPGAEulaDialog returned null.");
      uiResultString = string.Empty;
      return UIAction.UIActionResult.Cancel;
    }



    /// <summary>
    /// Follows the same flow as the PPC page, but it is keyed on FPGAEULAACCEPTED and reads a
    /// different license file.
    /// </summary>
    private AsyncShowDialogResult AsyncShowFPGAEulaDialog(Object[] args)
    {
      AsyncShowDialogResult _ret = new AsyncShowDialogResult();
      string _acceptEula = Globals.Properties.GetProperty("FPGAEULAACCEPTED");
      bool _accept = ("1" == _acceptEula);


      if (!CmdLineOptions.ClOptions.NoGui)
      {
        TornetecEulaDialog _dlg = new TornetecEulaDialog();

        _dlg.lblHeaderTitle.Text = "RTI FPGA License Agreement";
        _dlg.lblHeaderText.Text = "Please read the following license agreement carefully.";

        _dlg.radioButtonAcceptNo.Checked = !_accept;
        _dlg.radioButtonAcceptYes.Checked = _accept;
        _dlg.btnNext.Enabled = _accept;

        if (!_accept)
        {
          _dlg.btnCancel.Select();
        }
        else
        {
          _dlg.btnNext.Select();
        }

        _dlg.richTextBoxEula.Text = @"torneTec_EULA.txt";

        //pick EULA file from msi search path
        string _msiSearch = Globals.Properties.GetProperty("MsiSearchPath");

        if (string.Empty != _msiSearch)
        {
          // The file name contains spaces and is appended as is to the search path.
          string _fpgaeula = Filesystem.EndWithPathSeperator(_msiSearch) + "RTI FPGA Programming Blockset FPGA Interface_License.txt";

          FileInfo _info = new FileInfo(_fpgaeula);
          if (_info.Exists)
          {
            _dlg.richTextBoxEula.LoadFile(_info.FullName, RichTextBoxStreamType.PlainText);
          }
        }

        // The modal result decides whether FPGAEULAACCEPTED is set below.
        _ret.uiActionResult = UIAction.ShowUIDialogWithStdSize(_dlg, BackgroundWindow.backgroundForm);

        if (UIAction.UIActionResult.Next == _ret.uiActionResult)
        {
          _ret.uiResultString = string.Format("{0} {1}=\"{2}\"", "SetProperty", "FPGAEULAACCEPTED", "1");
        }
      }
      else
      {
        _ret.uiActionResult = UIAction.UIActionResult.Next;
        _ret.uiResultString = string.Empty;
      }

      LastDlgResult = _ret;

      return _ret;
    }


    /// <summary>
    /// Unpacks the ISA license page's result in the same way as the FPGA wrapper.
    /// </summary>
    private UIAction.UIActionResult ShowISAEulaDialog(out string uiResultString, Object args)
    {
      object obj = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowISAEulaDialog), new object[] { args});

      if (null != obj)
      {
        AsyncShowDialogResult _ret = obj as AsyncShowDialogResult;
        uiResultString = _ret.uiResultString;

        return _ret.uiActionResult;
      }

      Log.Logger.Error("AsyncShowEulaDialog returned null.");
      uiResultString = string.Empty;
      return UIAction.UIActionResult.Cancel;
    }


    /// <summary>
    /// Follows the same flow again, keyed on ISAEULAACCEPTED and reading IsaLicense.txt.
    /// </summary>
    private AsyncShowDialogResult AsyncShowISAEulaDialog(Object[] args)
    {
      AsyncShowDialogResult _ret = new AsyncShowDialogResult();
      string _acceptEula = Globals.Properties.GetProperty("ISAEULAACCEPTED");
      bool _accept = ("1" == _acceptEula);


      if (!CmdLineOptions.ClOptions.NoGui)
      {
        TornetecEulaDialog _dlg = new TornetecEulaDialog();

        _dlg.lblHeaderTitle.Text = "ParallelGrafics End-User License Agreement";
        _dlg.lblHeaderText.Text = "Please read the following license agreement carefully.";

        _dlg.radioButtonAcceptNo.Checked = !_accept;
        _dlg.radioButtonAcceptYes.Checked = _accept;
        _dlg.btnNext.Enabled = _accept;

        if (!_accept)
        {
          _dlg.btnCancel.Select();
        }
        else
        {
          _dlg.btnNext.Select();
        }
                
        _dlg.richTextBoxEula.Text = @"torneTec_EULA.txt";

        //pick EULA file from msi search path
        string _msiSearch = Globals.Properties.GetProperty("MsiSearchPath");

        if (string.Empty != _msiSearch)
        {
          string _isaeula = Filesystem.EndWithPathSeperator(_msiSearch) + "IsaLicense.txt";

          FileInfo _info = new FileInfo(_isaeula);
          if (_info.Exists)
          {
            _dlg.richTextBoxEula.LoadFile(_info.FullName, RichTextBoxStreamType.PlainText);
          }
        }

        _ret.uiActionResult = UIAction.ShowUIDialogWithStdSize(_dlg, BackgroundWindow.backgroundForm);

        if (UIAction.UIActionResult.Next == _ret.uiActionResult)
        {
          // Yields SetProperty ISAEULAACCEPTED="1" when Next was chosen.
          _ret.uiResultString = string.Format("{0} {1}=\"{2}\"", "SetProperty", "ISAEULAACCEPTED", "1");
        }
      }
      else
      {
        _ret.uiActionResult = UIAction.UIActionResult.Next;
        _ret.uiResultString = string.Empty;
      }

      LastDlgResult = _ret;

      return _ret;
    }

    /// <summary>
    /// Shows the get msi search path dialog.
    /// </summary>
    /// <param name="uiResultString">The ui result string.</param>
    /// <param name="args">The args.</param>
    /// <returns></returns>
    public UIAction.UIActionResult ShowGetMsiSearchPathDialog(out string uiResultString, Object args)
    {
      // A null result here comes from a failed validation in cascaded mode, where the Async method
      // clears its result.
      object obj = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowGetMsiSearchPathDialog), new object[] {args});

      if(null != obj)
      {
        AsyncShowDialogResult _ret = obj as AsyncShowDialogResult;
        uiResultString = _ret.uiResultString;

        Log.Logger.Trace("AsyncShowGetMsiSearchPathDialog returned {0}", uiResultString);

        if(null == _ret)
        {
          return UIAction.UIActionResult.Cancel;
        }
        return _ret.uiActionResult;
      }

      // In cascaded mode a null result is an expected failure, so no error is logged. Either way
      // the caller gets Cancel and an empty string.
      if (!Globals.Properties.GetProperty("_BsCascadedBootStrapper").Equals("1"))
        Log.Logger.Error("AsyncShowGetMsiSearchPathDialog returned null.");

      uiResultString = string.Empty;
      return UIAction.UIActionResult.Cancel;
    }

    /// <summary>
    /// Async UI Dialog to get the MsiSearchPath.
    /// </summary>
    /// <param name="args">The args.</param>
    /// <returns></returns>
    private AsyncShowDialogResult AsyncShowGetMsiSearchPathDialog(Object[] args)
    {
      // If neither a GUI nor cascaded mode applies, this fresh result is returned without any
      // field set in this method.
      AsyncShowDialogResult _ret = new AsyncShowDialogResult();
      string _newMsiSearchPath = string.Empty;
      string _oldMsiSearchPath = string.Empty;
      string _searchPath = string.Empty;

      // The page runs with a GUI, or silently when _BsCascadedBootStrapper is "1", even under
      // NoGui.
      if(!CmdLineOptions.ClOptions.NoGui || Globals.Properties.GetProperty("_BsCascadedBootStrapper").Equals("1"))
      {
        if(Globals.Properties.Contains("MsiSearchPath"))
        {
          string _oldMsiSearchPathValue = Globals.Properties.GetProperty("MsiSearchPath");
          // Stored values may contain variables, which are expanded before use as the initial
          // folder and as input to the SearchPath recalculation.
          _oldMsiSearchPath = VariablePattern.ReplaceVariables(_oldMsiSearchPathValue);
        }

        if (Globals.Properties.Contains("SearchPath"))
        {
          string _oldSeachPathValue = Globals.Properties.GetProperty("SearchPath");
          _searchPath = VariablePattern.ReplaceVariables(_oldSeachPathValue);
        }

        // Only a non-cascaded run asks the user; a cascaded run checks the stored path instead.
        if (!Globals.Properties.GetProperty("_BsCascadedBootStrapper").Equals("1"))
        {
          // Build dialog to read the msi search path
          bool _tryAgain;

          // while search path is wrong ask again.
          do
          {
            // Show folder browser dialog for search path
            _tryAgain = false;
            // A new dialog is built on every pass and opens at the expanded old MsiSearchPath.
            TornetecGetPathTemplateDialog _dlg = new TornetecGetPathTemplateDialog(new TornetecGetPathTemplateDialog.FolderOrFileBrowserInfoBlock
            {
              DialogKind = TornetecGetPathTemplateDialog.BrowseDialogKind.Folder,
              InitialDirectory = _oldMsiSearchPath,
              Title = Resources.TornetecGetPathTemplateDialog_FolderBrowserDialog_Description
            });

            // Hiding Skip leaves Next, Back or Cancel as the only ways to leave the page.
            _dlg.btnSkip.Enabled = false;
            _dlg.btnSkip.Visible = false;
            _dlg.btnBack.Enabled = true;
            _dlg.btnBack.Visible = true;

            _dlg.lblHeaderTitle.Text = Resources.GetMsiSearchPathDialog_lblHeaderTitle;
            _dlg.lblHeaderText.Text = Resources.GetMsiSearchPathDialog_lblHeaderText;
            _dlg.lblPathBoxInfo.Text = Resources.GetMsiSearchPathDialog_lblPathBoxInfo;
            _dlg.lblPathBoxText.Text = string.Empty;

            _ret.uiActionResult = UIAction.ShowUIDialogWithStdSize(_dlg, BackgroundWindow.backgroundForm);

            // Back or Cancel leave _tryAgain false, so the loop ends without touching any
            // property.
            if (UIAction.UIActionResult.Next == _ret.uiActionResult)
            {
              _tryAgain = false;
              // The text is trimmed before it is checked. For example, "  D:\Setup  " becomes
              // "D:\Setup".
              _dlg.txtPath.Text = _dlg.txtPath.Text.Trim();
              _newMsiSearchPath = _dlg.txtPath.Text;
              int _validationResult;

              if (!string.IsNullOrEmpty(_newMsiSearchPath))
              {
                _validationResult = Helpers.ValidateMsiSearchPath(_newMsiSearchPath);

                // -1 is the only result that is rejected; every other value is accepted.
                if (_validationResult == -1)// invalid path? ask again
                {
                  Log.Logger.Warn(Resources.Msg_Wrong_MsiSearchPath);

                  System.Windows.Forms.DialogResult diagResult =
                    MessageBox.Show(BackgroundWindow.backgroundForm,
                    Resources.Msg_Wrong_MsiSearchPath,
                    Resources.Title_TornetecSetup,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                  _tryAgain = true;
                }
                else if (!(string.IsNullOrEmpty(_oldMsiSearchPath) || string.IsNullOrEmpty(_searchPath)))
                {
                  /*
                   * changing msisearchpath is in effect also changing the path of non msi files that
                   * are located in the searchpath folder. The relative path to the non msi file resources has
                   * to be adjusted by writing the new searchpath to the property store.
                   */

                  string _newSearchPath = Helpers.ConstructChangedSearchPath(_newMsiSearchPath, _oldMsiSearchPath, _searchPath);

                  // This step is reached only when both the old MsiSearchPath and SearchPath are
                  // non-empty. The new SearchPath is derived from the new path, the old path and
                  // the current SearchPath, and it must exist as a directory.
                  if (Directory.Exists(_newSearchPath))
                  {
                    Log.Logger.Trace("New searchpath is: \"{0}\"", _newSearchPath);

                    // SearchPath is overwritten at once, before MsiSearchPath itself is committed
                    // below.
                    Globals.Properties.AddProperty("SearchPath", _newSearchPath);
                    _tryAgain = false;
                  }
                  else
                  {
                    Log.Logger.Warn("New searchpath does not exist: \"{0}\"", _newSearchPath);

                    System.Windows.Forms.DialogResult diagResult =
                      MessageBox.Show(BackgroundWindow.backgroundForm,
                      Resources.Msg_Wrong_MsiSearchPath,
                      Resources.Title_TornetecSetup,
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Error);

                    // A missing derived folder shows the same error and asks again, and SearchPath
                    // stays unchanged.
                    _tryAgain = true;
                  }
                }
              }
              else // path is empty so reenter the path
              {
                // Input that is empty after trimming, such as "   ", shows the error and asks
                // again.
                Log.Logger.Warn(Resources.Msg_InvalidCharactersInPath);

                System.Windows.Forms.DialogResult diagResult =
                      MessageBox.Show(BackgroundWindow.backgroundForm,
                      Resources.Msg_Wrong_MsiSearchPath,
                      Resources.Title_TornetecSetup,
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Error);
                _tryAgain = true;
              }

              // The new path is committed only when every check on this pass passed.
              if (!_tryAgain)
              {
                _dlg.txtPath.Text = _newMsiSearchPath;
                Globals.Properties.AddProperty("MsiSearchPath", _newMsiSearchPath);
                // For example, "D:\Setup" gives SetProperty MsiSearchPath="D:\Setup".
                _ret.uiResultString = string.Format("{0} {1}=\"{2}\"", "SetProperty", "MsiSearchPath", _dlg.txtPath.Text);
              }
            }
          } while (_tryAgain);
        }
        else
        {
          // Backward compatibility: use msisearchpath directly as searchpath
          int _validationResult = Helpers.ValidateMsiSearchPath(_oldMsiSearchPath);

          // In cascaded mode the stored path is validated without a dialog. On failure _ret
          // becomes null, and the wrapper turns that into Cancel.
          if (_validationResult == -1)// invalidpath? Quit Action with failure
          {
            Log.Logger.Warn(Resources.Msg_Wrong_MsiSearchPath);
            _ret = null;
          }

          // The expanded value is written back whether or not it passed validation.
          Globals.Properties.AddProperty("MsiSearchPath", _oldMsiSearchPath);
        }
      }

      // LastDlgResult is null after a cascaded failure.
      LastDlgResult = _ret;

      return _ret;
    }

    /// <summary>
    /// Unpacks the install-path page's result the same way and logs the returned command string.
    /// </summary>
    private UIAction.UIActionResult ShowGetInstallPathDialog(out string uiResultString, Object args)
    {
      object obj = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowGetInstallPathDialog), new object[] { args });

      if (null != obj)
      {
        AsyncShowDialogResult _ret = obj as AsyncShowDialogResult;
        uiResultString = _ret.uiResultString;

        Log.Logger.Trace("AsyncShowGetInstallPathDialog returned {0}", uiResultString);

        return _ret.uiActionResult;
      }

      Log.Logger.Error("AsyncShowGetInstallPathDialog returned null.");
      uiResultString = string.Empty;
      return UIAction.UIActionResult.Cancel;
    }
  }
}
