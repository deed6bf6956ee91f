/*
 * Tests the setup's wizard pages by driving their modal dialogs. Each test prepares shared state
 * (host properties, the installation set, installed instances, the static NoGui option), then
 * shows a page through WizardHost.Show or DialogDriver.Run. The steps passed in handle the dialogs
 * one after another in the order they appear: the page, any message box, and the page again when
 * it is shown a second time. The tests then check the page's UIActionResult, its result string and
 * the properties it left behind. Several tests overwrite static state such as Globals.Features,
 * InstanceStore.InstalledInstances and CmdLineOptions.ClOptions.NoGui.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.Tests.Support;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Helpers.Arp;
using Xunit;

namespace torneTec.SetupGen.Bootstrapper.Tests
{
    /// <summary>
    /// The wizard pages as the setup shows them: through UIAction.ShowUIDialogWithStdSize and the
    /// actions of UIActionStore, with the background window as owner.
    /// </summary>
    public class WizardPageTests
    {
        /// <summary>
        /// result starts at SkippedFalseCondition, which neither case expects, so the test also
        /// fails if ShowUIDialogWithStdSize never assigns it.
        /// </summary>
        [Theory]
        [InlineData("btnNext", UIAction.UIActionResult.Next)]
        [InlineData("btnBack", UIAction.UIActionResult.Back)]
        public void PageButtonGivesItsStep(string button, UIAction.UIActionResult expected)
        {
            using (new WizardHost())
            using (TornetecDialogTemplateDialog page = new TornetecDialogTemplateDialog())
            {
                UIAction.UIActionResult result = UIAction.UIActionResult.SkippedFalseCondition;
                DialogDriver.Run(() => result = UIAction.ShowUIDialogWithStdSize(page, UserInterface.BackgroundWindow.backgroundForm),
                    DialogDriver.Click(button));
                Assert.Equal(expected, result);
            }
        }

        [Fact]
        public void CancelIsConfirmedAndNoShowsThePageAgain()
        {
            using (WizardHost host = new WizardHost())
            using (TornetecDialogTemplateDialog page = new TornetecDialogTemplateDialog())
            {
                // result starts at Next so that Cancel can only come from the call under test.
                UIAction.UIActionResult result = UIAction.UIActionResult.Next;
                string skipAfterNo = null;
                // The steps are, in order: Cancel on the page, No on the confirmation, Cancel
                // again on the page shown a second time, then Yes. The third step reads
                // _BsSkipSetupByUser first, while the first answer was still No.
                List<Form> seen = DialogDriver.Run(() => result = UIAction.ShowUIDialogWithStdSize(page, UserInterface.BackgroundWindow.backgroundForm),
                    DialogDriver.Click("btnCancel"),
                    DialogDriver.Answer(DialogResult.No),
                    dialog => { skipAfterNo = host.Properties.GetProperty("_BsSkipSetupByUser"); DialogDriver.Click("btnCancel")(dialog); },
                    DialogDriver.Answer(DialogResult.Yes));
                // seen[2] is the third dialog handled, which must be the same page instance shown
                // again and not a new form.
                Assert.Same(page, seen[2]);
                Assert.Equal("0", skipAfterNo);
                Assert.Equal(UIAction.UIActionResult.Cancel, result);
                // The skip flag only becomes "1" after the Yes; after the No it was still "0".
                Assert.Equal("1", host.Properties.GetProperty("_BsSkipSetupByUser"));
            }
        }

        [Fact]
        public void EulaPageGivesNextOnlyWhileAccepted()
        {
            using (WizardHost host = new WizardHost())
            {
                // Show takes the action name, an argument string (null here) and the steps, and
                // returns the result, the result string and the dialogs handled.
                WizardHost.Shown shown = host.Show("EulaDialog", null, dialog =>
                {
                    TornetecEulaDialog page = (TornetecEulaDialog)dialog;
                    // Next starts disabled and follows the accept radio buttons both ways, so
                    // switching back to No disables it again.
                    Assert.False(page.btnNext.Enabled);
                    page.radioButtonAcceptYes.Checked = true;
                    Assert.True(page.btnNext.Enabled);
                    page.radioButtonAcceptNo.Checked = true;
                    Assert.False(page.btnNext.Enabled);
                    page.radioButtonAcceptYes.Checked = true;
                    page.btnNext.PerformClick();
                });

                Assert.Equal(UIAction.UIActionResult.Next, shown.Result);
                Assert.Equal("SetProperty EULAACCEPTED=\"1\"", shown.ResultString);
            }
        }

        [Fact]
        public void InstallPathPageRefusesInvalidCharactersAndTakesAValidFolder()
        {
            using (WizardHost host = new WizardHost())
            {
                host.CreateMatlabStore();
                host.Properties.AddProperty("DSTARGETDIR", @"C:\torneTec\Sample");
                // DoInstall sets the platform from SetupInfo.xml before the pages run
                host.Properties.AddProperty("MsiPlatform", "x64");
                // A unique folder name under the temp path, using the first 8 hex characters of a
                // GUID; the test never creates this folder.
                string valid = Path.Combine(Path.GetTempPath(), "wizard-target-" + Guid.NewGuid().ToString("N").Substring(0, 8));
                // '|' is not allowed in a Windows path, so the first Next brings up the
                // Msg_InvalidCharactersInPath message. After it is answered with OK, the page
                // comes back as the third dialog and gets the valid folder.
                WizardHost.Shown shown = host.Show("GetInstallPathDialog", null,
                    dialog => { ((TornetecGetPathTemplateDialog)dialog).txtPath.Text = @"C:\torneTec\Sam|ple"; DialogDriver.Click("btnNext")(dialog); },
                    DialogDriver.Answer(DialogResult.OK, Resources.Msg_InvalidCharactersInPath),
                    dialog => { ((TornetecGetPathTemplateDialog)dialog).txtPath.Text = valid; DialogDriver.Click("btnNext")(dialog); });

                Assert.IsType<TornetecGetPathTemplateDialog>(shown.Dialogs[2]);
                Assert.Equal(UIAction.UIActionResult.Next, shown.Result);
                // Only the start of the property value is checked, up to the end of the folder
                // path.
                Assert.Contains("DSTARGETDIR=\"" + valid, shown.ResultString);
            }
        }

        [Fact]
        public void PathPageSkipClearsThePath()
        {
            using (WizardHost host = new WizardHost())
            {
                // Skip on a path page returns Skip and sets the compiler path to an empty string
                // rather than leaving it unset.
                WizardHost.Shown shown = host.Show("GetTMS320C2xCompilerPathDialogName", null, DialogDriver.Click("btnSkip"));

                Assert.Equal(UIAction.UIActionResult.Skip, shown.Result);
                Assert.Equal("SetProperty TMS320C2XCOMPILERPATH=\"\"", shown.ResultString);
            }
        }

        [Fact]
        public void FeaturePageReturnsTheSelectedTreeStateAndRefusesAnEmptySelection()
        {
            using (WizardHost host = new WizardHost())
            {
                host.LoadInstallationSet();
                host.Properties.AddProperty("_BsInstall", "1");
                WizardHost.Shown shown = host.Show("FeatureTreeSelectionDialog", null,
                    dialog =>
                    {
                        // a new installation starts with all top-level features selected
                        PressSpaceOn(dialog, "Package A");
                        // Deselecting both top-level packages leaves nothing selected, so Next
                        // shows MSg_NoFeatureSelected. After OK, the page comes back and B is
                        // selected again.
                        PressSpaceOn(dialog, "Package B");
                        DialogDriver.Click("btnNext")(dialog);
                    },
                    DialogDriver.Answer(DialogResult.OK, Resources.MSg_NoFeatureSelected),
                    dialog =>
                    {
                        PressSpaceOn(dialog, "Package B");
                        DialogDriver.Click("btnNext")(dialog);
                    });

                Assert.Equal(UIAction.UIActionResult.Next, shown.Result);
                // B with the package it requires, which has no node of its own
                Assert.Equal(new[] { InstallationSet.PackageB, InstallationSet.BootstrapperPackage }, Globals.Features.SelectedPackageGuids.ToArray());
                // The result string is the same text the global feature tree gives for its current
                // state.
                Assert.Equal(Globals.Features.TreeStateToString(), shown.ResultString);
            }
        }

        /// <summary>
        /// Selects the feature's node in the page's tree and presses the space bar there, which
        /// selects or deselects the feature.
        /// </summary>
        private static void PressSpaceOn(Form page, string feature)
        {
            // Uses the first TreeView found on the page.
            TreeView tree = DialogDriver.All<TreeView>(page)[0];
            tree.Focus();
            tree.SelectedNode = FindNode(tree.Nodes, feature);
            // OnKeyDown is protected on Control, so reflection calls it directly. This runs the
            // tree's space-bar handling on the selected node without sending a real keystroke.
            typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(tree, new object[] { new KeyEventArgs(Keys.Space) });
        }

        /// <summary>
        /// Searches depth first in node order and returns the first node whose text matches
        /// exactly. It returns null when nothing matches, which would leave the tree with no
        /// selected node.
        /// </summary>
        private static TreeNode FindNode(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode node in nodes)
            {
                TreeNode found = node.Text == text ? node : FindNode(node.Nodes, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Each option must set its own mode property to "1" and clear the others, including
        /// _BsInstall, which the test sets beforehand.
        /// </summary>
        [Theory]
        [InlineData("radModify", "_BsModify")]
        [InlineData("radRepair", "_BsRepair")]
        [InlineData("radUninstall", "_BsUninstall")]
        public void MaintenancePageSetsExactlyOneMode(string option, string property)
        {
            using (WizardHost host = new WizardHost())
            {
                host.LoadInstallationSet();
                host.Properties.AddProperty("_BsInstall", "1");
                List<Action<Form>> steps = new List<Action<Form>>
                {
                    dialog => { DialogDriver.Click(option)(dialog); DialogDriver.Click("btnNext")(dialog); }
                };
                // Only uninstall asks for confirmation. After the No the option is still chosen on
                // the returned page, so clicking Next alone is enough before the Yes.
                if (option == "radUninstall")
                {
                    // a No to the removal shows the page again
                    steps.Add(DialogDriver.Answer(DialogResult.No));
                    steps.Add(DialogDriver.Click("btnNext"));
                    steps.Add(DialogDriver.Answer(DialogResult.Yes));
                }

                WizardHost.Shown shown = host.Show("ModifyRepairOrUninstallDialog", null, steps.ToArray());

                Assert.Equal(UIAction.UIActionResult.Next, shown.Result);
                Assert.Equal("SetProperty " + property + "=\"1\"", shown.ResultString);
                string[] modes = { "_BsInstall", "_BsModify", "_BsRepair", "_BsUninstall" };
                // Exactly one of the four mode properties may be "1", and it must be the one for
                // the chosen option.
                Assert.Equal(new[] { property }, modes.Where(mode => host.Properties.GetProperty(mode) == "1").ToArray());
            }
        }

        [Fact]
        public void InstancePageInstallsTheChosenFreeInstance()
        {
            using (WizardHost host = new WizardHost())
            {
                host.LoadInstallationSet();
                // The main product code ends in "0}", and swapping the digit gives the code of
                // instance 1. Instance 1 is then recorded as installed at the sample location.
                string firstInstance = InstallationSet.MainProductCode.Replace("0}", "1}");
                InstanceStore.InstalledInstances = new List<ArpMainEntry>
                {
                    new ArpMainEntry(firstInstance, new Dictionary<string, string> { { "InstallLocation", @"C:\torneTec\Sample" } }, new List<string>())
                };
                WizardHost.Shown shown = host.Show("SelectProductInstanceToInstallDialog", null, dialog =>
                {
                    SelectProductInstanceToModifyDialog page = (SelectProductInstanceToModifyDialog)dialog;
                    // The radio buttons are listed in group order, so [0] is instance 1 and [3] is
                    // instance 4. The installed instance 1 is disabled, the first free one is
                    // preselected, and Next stays disabled until checkBoxNext is ticked.
                    List<RadioButton> instances = DialogDriver.All<RadioButton>(page.radGrpInstances);
                    Assert.False(instances[0].Enabled);
                    Assert.True(instances[1].Checked);
                    Assert.False(page.btnNext.Enabled);
                    instances[3].Checked = true;
                    page.checkBoxNext.Checked = true;
                    page.btnNext.PerformClick();
                });

                string fourthInstance = firstInstance.Replace("1}", "4}");
                Assert.Equal(UIAction.UIActionResult.Next, shown.Result);
                Assert.Equal("SetProperty MAINPRODUCTCODE=\"" + fourthInstance + "\"", shown.ResultString);
                Assert.Equal(fourthInstance, host.Properties.GetProperty("MAINPRODUCTCODE"));
                // Choosing instance 4 also sets TRANSFORMS to the matching instance transform.
                Assert.Equal(":_Set 4", host.Properties.GetProperty("TRANSFORMS"));
            }
        }

        /// <summary>
        /// Neither case passes steps, so the page must decide without showing a dialog.
        /// </summary>
        [Theory]
        [InlineData(false, false, '1')]
        [InlineData(true, true, '0')]
        public void InstancePageChoosesWithoutAskingWhenItNeedNot(bool installed, bool silent, char expected)
        {
            using (WizardHost host = new WizardHost())
            {
                host.LoadInstallationSet();
                string code = InstallationSet.MainProductCode;
                if (installed)
                {
                    InstanceStore.InstalledInstances = new List<ArpMainEntry>
                    {
                        new ArpMainEntry(code.Replace("0}", "1}"), new Dictionary<string, string> { { "InstallLocation", @"C:\torneTec\Sample" } }, new List<string>())
                    };
                }
                CmdLineOptions.ClOptions.NoGui = silent;

                WizardHost.Shown shown = host.Show("SelectProductInstanceToInstallDialog", null);

                Assert.Equal(UIAction.UIActionResult.Next, shown.Result);
                // With nothing installed, the code for instance 1 is chosen. When silent with
                // instance 1 installed, MAINPRODUCTCODE keeps the code ending in "0".
                Assert.Equal(code.Replace("0}", expected + "}"), host.Properties.GetProperty("MAINPRODUCTCODE"));
            }
        }

        [Theory]
        [InlineData(false, false, UIAction.UIActionResult.Cancel)]
        [InlineData(false, true, UIAction.UIActionResult.Cancel)]
        [InlineData(true, false, UIAction.UIActionResult.Next)]
        public void SearchPathCheckBlocksAMissingFolder(bool exists, bool silent, UIAction.UIActionResult expected)
        {
            using (WizardHost host = new WizardHost())
            {
                // A unique folder that exists only when the case creates it.
                string folder = Path.Combine(Path.GetTempPath(), "searchpath-" + Guid.NewGuid().ToString("N"));
                if (exists)
                {
                    Directory.CreateDirectory(folder);
                }
                host.Properties.AddProperty("SearchPath", folder);
                CmdLineOptions.ClOptions.NoGui = silent;
                try
                {
                    // Only a missing folder in an interactive run shows a message, which is
                    // answered with OK. The result is still Cancel, so the message informs but
                    // does not let the setup continue.
                    WizardHost.Shown shown = host.Show("BlockSearchPathNotFound", null, exists || silent ? new Action<Form>[0] : new[] { DialogDriver.Answer(DialogResult.OK) });

                    Assert.Equal(expected, shown.Result);
                }
                finally
                {
                    // Only a folder this test created is deleted.
                    if (exists)
                    {
                        Directory.Delete(folder);
                    }
                }
            }
        }

        /// <summary>
        /// With 1.2.2 installed, the page asks and follows the answer, and a silent run continues.
        /// With 1.2.3 installed, it cancels whatever the answer. The EFPT variant with 1.2.4
        /// installed also cancels.
        /// </summary>
        [Theory]
        [InlineData("BlockNewerVersionInstalled", "1.2.2", DialogResult.OK, UIAction.UIActionResult.Next)]
        [InlineData("BlockNewerVersionInstalled", "1.2.2", DialogResult.Cancel, UIAction.UIActionResult.Cancel)]
        [InlineData("BlockNewerVersionInstalled", "1.2.2", null, UIAction.UIActionResult.Next)]
        [InlineData("BlockNewerVersionInstalled", "1.2.3", DialogResult.OK, UIAction.UIActionResult.Cancel)]
        [InlineData("BlockNewerVersionInstalled", "1.2.3", null, UIAction.UIActionResult.Cancel)]
        [InlineData("BlockNewerEFPTInstalled", "1.2.4", DialogResult.OK, UIAction.UIActionResult.Cancel)]
        public void VersionCheckAsksBeforeAnUpdateAndBlocksTheSameOrANewerVersion(string action, string installed, DialogResult? answer, UIAction.UIActionResult expected)
        {
            using (WizardHost host = new WizardHost())
            {
                host.LoadInstallationSet();
                host.InstallProduct(installed);
                // no answer: a silent run
                CmdLineOptions.ClOptions.NoGui = answer == null;

                // The second argument passes the product name to the check.
                WizardHost.Shown shown = host.Show(action, "name=torneTec Sample", answer == null ? new Action<Form>[0] : new[] { DialogDriver.Answer(answer.Value) });

                Assert.Equal(expected, shown.Result);
                // IsUpdate is "1" only when the check lets the setup go on; otherwise it stays
                // unset.
                Assert.Equal(expected == UIAction.UIActionResult.Next ? "1" : null, host.Properties.GetProperty("IsUpdate"));
            }
        }

        /// <summary>
        /// Interactively, the test unticks the box and expects "0". A silent run keeps the default
        /// and gives "1".
        /// </summary>
        [Theory]
        [InlineData(false, "0")]
        [InlineData(true, "1")]
        public void FileAssociationPageKeepsTheAnswer(bool silent, string expected)
        {
            using (WizardHost host = new WizardHost())
            {
                CmdLineOptions.ClOptions.NoGui = silent;
                WizardHost.Shown shown = host.Show("DialogEFPTFileAssociations", null, silent ? new Action<Form>[0] : new Action<Form>[]
                {
                    dialog =>
                    {
                        // without an earlier answer the files are associated
                        Assert.True(((AskRunExternalProgamDialog)dialog).checkBoxStartPrgram.Checked);
                        // Clicking toggles the pre-ticked box off before Next.
                        DialogDriver.Click("checkBoxStartPrgram")(dialog);
                        DialogDriver.Click("btnNext")(dialog);
                    }
                });

                Assert.Equal(UIAction.UIActionResult.Next, shown.Result);
                Assert.Equal(expected, host.Properties.GetProperty("EFPT_FILEASSOCIATIONS"));
            }
        }
    }
}
