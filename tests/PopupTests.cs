/*
 * Checks the popup library through its example scene: each test clicks a handler button by name,
 * then presses a popup button, and reads the example's status text and the shown screen. The
 * constructor loads the scene and runs one frame before the first command. find() looks up a
 * transform by its name and throws if there is none.
 */
using System.Linq;
using Elnovex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The popup library's jobs, through the popup-example scene.
public class PopupTests : SceneTest {
    public PopupTests() {
        load("popup-example");
        PlayerLoop.Step();
    }

    /// <summary>
    /// Each handler reports the popup's result by writing this text.
    /// </summary>
    static string status => Object.FindObjectOfType<ElnovexPopupExample>().statusText.text;

    static Transform find(string name) => Object.FindObjectsOfType<Transform>().First(t => t.name == name);

    [Theory]
    [InlineData("SimpleOK", "OK", "")]
    [InlineData("OneButtonCustom", "Alright!", "")]
    [InlineData("OneButtonWithCallback", "OK", "Received callback from One Button Popup")]
    [InlineData("TwoButton", "No", "User selected item 1 on the Two Button Popup")]
    [InlineData("ThreeButton", "Never Again", "User selected item 2 on the Three Button Popup")]
    public void APopupButtonReportsItsIndexAndTheAnimatedPanelClosesAfterwards(string handler, string press, string expected) {
        run("click " + handler);
        // An empty result means the button was active when it was pressed; a disabled one prints a
        // message instead.
        Assert.Equal("", run("click " + press));
        Assert.Equal(expected, status);
        // The panel is still shown right after the press and leaves only over the following frames
        // of its closing animation.
        Assert.Contains("popupPanel", show());
        until(() => !show().Contains("popupPanel"));
    }

    [Fact]
    public void HighlightTextTakesTheManagersColour() {
        run("click Highlight");
        // The highlighted text is wrapped in a color tag that uses the manager's colour, #FF3300.
        Assert.Contains("<color=#FF3300>built-in highlight text</color>", show());
    }

    [Fact]
    public void TheInputPopupHandsOnTheTypedText() {
        run("click InputPopup");
        run("type inputWidget hello there");
        run("click Submit");
        Assert.Equal("User input the string: hello there", status);
    }

    [Fact]
    public void TheLoadingScreenHasNoButtonUntilItIsHidden() {
        run("click LoadingScreen");
        PlayerLoop.Step();
        Assert.Contains("Loading screens are just popups", show());
        // A loading screen is shown without its button row.
        Assert.DoesNotContain("popupButtonParent", show());
        until(() => !show().Contains("popupPanel"));
    }

    [Fact]
    public void AContextPopupStandsAtItsButtonAndReportsTheChosenIndex() {
        run("click ContextPopup");
        // The popup is placed on its anchor as soon as it opens, before any frame runs.
        Assert.Equal(find("ContextPopup").position, find("ContextPopupAnchor").position);
        Assert.Equal("", run("click contextSprite1"));
        Assert.Equal("User selected item 1 on the Context Popup", status);
    }

    [Fact]
    public void APanelReopenedWhileClosingStaysOpen() {
        run("click SimpleOK");
        PlayerLoop.Step();
        // Pressing OK starts the close, and the popup is opened again before that close can
        // finish.
        run("click OK");
        run("click SimpleOK");
        for (int frame = 0; frame < 5; frame++) {
            PlayerLoop.Step();
        }
        // Five frames later the OK button must still take a click, so the second opening was not
        // undone by the first close.
        Assert.Equal("", run("click OK"));
    }

    [Fact]
    public void TheSingletonIsTheOneManagerAndASecondLogsAnError() {
        Assert.Same(Object.FindObjectOfType<PopupManager>(), ElnovexSingleton<PopupManager>.instance);
        new GameObject("SecondPopupManager", typeof(PopupManager));
        // One frame lets the second manager's start-up code run and log its error.
        PlayerLoop.Step();
        Assert.Contains("ERROR Multiple PopupManager objects found in this scene!", console.ToString());
    }
}
