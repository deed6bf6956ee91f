/*
 * Checks that ErrorState.ErrorLevelCollected is the sum of the per-phase static levels: -100 +
 * -1000 + 0 + -100000 + 0 gives -101100.
 */
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using Xunit;

namespace torneTec.SetupGen.Bootstrapper.Tests
{
    public class ErrorStateTests
    {
        [Fact]
        public void CollectedLevelAddsTheLevelsOfAllPhases()
        {
            ErrorState.PreMsiErrorLevel_3 = -100;
            ErrorState.ExecuteErrorLevel_4 = -1000;
            ErrorState.InternalBSActionStoreErrorLevel_5 = 0;
            ErrorState.GuiMsiErrorLevel_6 = -100000;
            ErrorState.PostMsiErrorLevel_7 = 0;
            try
            {
                Assert.Equal(-101100, ErrorState.ErrorLevelCollected);
            }
            finally
            {
                // The levels are static and shared across tests, so they are put back to 0 even
                // when the assert fails.
                ErrorState.PreMsiErrorLevel_3 = 0;
                ErrorState.ExecuteErrorLevel_4 = 0;
                ErrorState.GuiMsiErrorLevel_6 = 0;
            }
        }
    }
}
