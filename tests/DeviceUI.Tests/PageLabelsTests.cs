using MonoMac.WebKit;
using Xunit;
using static DeviceUI.Tests.AppFixture;

namespace DeviceUI.Tests
{
    /// <summary>The main page's labels and buttons show words, not their element names.</summary>
    [Collection("App")]
    public class PageLabelsTests
    {
        readonly AppFixture app;
        public PageLabelsTests(AppFixture app) { this.app = app; }

        static string Text(DomNode root, string type, string name) => Find(root, type, name).TextContent;

        [Fact]
        public void MainPageLabelsAndButtonsShowTheirWords()
        {
            app.OnMain(() =>
            {
                var editor = Editor;
                var pollingRate = Find(Find(MainPage, "D3MSettings", "d3MSettings"), "ScrollComponent", "pollingRate");
                Assert.Equal(
                    new[] { "In-game mode", "Keyboard and mouse mode", "Slowest", "Name", "Close", "New action", "+", "−" },
                    new[]
                    {
                        Text(MainPage, "Label", "labelInGameMode"), Text(MainPage, "Label", "kmModeToggleBtnLabel"),
                        Text(MainPage, "Label", "lblSlowest"),
                        Text(editor, "Label", "labelAutoGenName2"), Text(editor, "Button", "buttonEditorClose"),
                        Text(Find(MainPage, "ButtonWithLabel", "newAction"), "Label", "text"),
                        Text(pollingRate, "Button", "sliderUp"), Text(pollingRate, "Button", "sliderDown"),
                    });
            });
        }
    }
}
