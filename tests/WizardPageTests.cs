using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.Tests.Support;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using Xunit;

namespace torneTec.SetupGen.Bootstrapper.Tests
{
    /// <summary>
    /// The wizard pages as the setup shows them: through UIAction.ShowUIDialogWithStdSize and the
    /// actions of UIActionStore, with the background window as owner.
    /// </summary>
    public class WizardPageTests
    {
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
                UIAction.UIActionResult result = UIAction.UIActionResult.Next;
                string skipAfterNo = null;
                List<Form> seen = DialogDriver.Run(() => result = UIAction.ShowUIDialogWithStdSize(page, UserInterface.BackgroundWindow.backgroundForm),
                    DialogDriver.Click("btnCancel"),
                    DialogDriver.Answer(DialogResult.No),
                    dialog => { skipAfterNo = host.Properties.GetProperty("_BsSkipSetupByUser"); DialogDriver.Click("btnCancel")(dialog); },
                    DialogDriver.Answer(DialogResult.Yes));
                Assert.Same(page, seen[2]);
                Assert.Equal("0", skipAfterNo);
                Assert.Equal(UIAction.UIActionResult.Cancel, result);
                Assert.Equal("1", host.Properties.GetProperty("_BsSkipSetupByUser"));
            }
        }
    }
}
