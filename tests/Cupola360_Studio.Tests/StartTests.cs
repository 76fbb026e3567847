/*
 * Builds and shows the main form as Program does, then checks that the form registers itself as
 * static_inst and that its connection label starts with the camera-search text.
 */
using System.Windows.Forms;
using Xunit;
using static Cupola360_Studio.Tests.Studio;

namespace Cupola360_Studio.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainFormIsBuiltAndShownAsProgramDoes()
        {
            ClearUserState();
            Cupola360Studio form = Create();
            Pump(() => form.Visible && form.IsHandleCreated);
            Assert.Same(form, Cupola360Studio.static_inst);
            Assert.Equal("Searching for a camera...", Get<Label>(form, "labelConnectionError").Text);
            Close(form);
        }
    }
}
