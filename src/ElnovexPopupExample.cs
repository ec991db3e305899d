/*
 * Demonstrates each popup variant from public UI handlers, each reaching the scene's PopupManager
 * through the singleton accessor. The callbacks report the user's choice by writing to statusText,
 * so it must be assigned before any callback fires. The loading screen has no buttons, so it is
 * shown and then closed by a timed call.
 */
using Elnovex;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ElnovexPopupExample : MonoBehaviour {
    /// <summary>
    /// Passed unchanged to the context popup; its callback only reacts to response indices 0 and 1.
    /// </summary>
    public Sprite[] contextSprites;
    public Text statusText;

    public void SimpleOKPressed() {
        ElnovexSingleton<PopupManager>.instance.ShowPopup("This is a simple popup.\n\nJust provide the text you want to display to the PopupManager.");
    }
    public void OneButtonCustomPressed() {
        ElnovexSingleton<PopupManager>.instance.ShowPopup("This is a one button popup.\n\nProvide the text to display and custom button text.", "Alright!", null);
    }
    public void HighlightPressed() {
        ElnovexSingleton<PopupManager>.instance.ShowPopup("This is an example of <color=highlight>built-in highlight text</color>.\n\nChange the highlight color in the PopupManager component.");
    }
    public void OneButtonWithCallbackPressed() {
        // The callback ignores responseIndex and only records that it fired.
        ElnovexSingleton<PopupManager>.instance.ShowPopup("This is a simple popup with a callback after the user presses the button.", (int responseIndex) => { statusText.text = "Received callback from One Button Popup"; });
    }
    public void TwoButtonPressed() {
        // responseIndex 0 takes the first branch; every other value, not only 1, falls into the
        // else.
        ElnovexSingleton<PopupManager>.instance.ShowPopup("This is a two button popup with a callback after the user presses a button.", "Yes", "No", (int responseIndex) => {
                if (responseIndex == 0) {
                    statusText.text = "User selected item 0 on the Two Button Popup";
                } else {
                    statusText.text = "User selected item 1 on the Two Button Popup";
                }
            });
    }
    public void ThreeButtonPressed() {
        // Index 0 and 1 get their own messages; any other value is reported as item 2.
        ElnovexSingleton<PopupManager>.instance.ShowPopup("This is a two button popup with a callback after the user presses a button.", "Yes", "No", "Never Again", (int responseIndex) => {
                if (responseIndex == 0) {
                    statusText.text = "User selected item 0 on the Three Button Popup";
                } else if (responseIndex == 1) {
                    statusText.text = "User selected item 1 on the Three Button Popup";
                } else {
                    statusText.text = "User selected item 2 on the Three Button Popup";
                }
            });
    }

    public void InputPopupPressed() {
        // The callback receives the submitted string and writes it into statusText.
        ElnovexSingleton<PopupManager>.instance.ShowInputPopup("For input popups, you can provide placeholder text when there is nothing in the input field.\n\nAlternately, you can provide default input text.", "Placeholder text", "", "Submit", (responseStr) => {
            statusText.text = "User input the string: " + responseStr;
        });
    }

    public void LoadingScreenPressed() {
        ElnovexSingleton<PopupManager>.instance.ShowLoadingScreen("Loading screens are just popups with no buttons and nothing for the user to interact with.\n\nThey must be closed manually with a HidePopup call.\n\nThis one will hide after 3 seconds.");
        // Invoke finds the method by its name string, so renaming HideLoadingScreen would stop the
        // screen closing without a compile error.
        Invoke("HideLoadingScreen", 3.0f);
    }

    /// <summary>
    /// Reached only through the Invoke above, three seconds after the loading screen is shown.
    /// </summary>
    void HideLoadingScreen() {
        ElnovexSingleton<PopupManager>.instance.HidePopup();
    }

    public void ContextPopupPressed(RectTransform rt) {
        // rt is passed straight to ShowContextPopup; indices other than 0 and 1 leave statusText
        // unchanged.
        ElnovexSingleton<PopupManager>.instance.ShowContextPopup(rt, contextSprites, (responseIndex) => {
            if (responseIndex == 0) {
                statusText.text = "User selected item 0 on the Context Popup";
            } else if (responseIndex == 1) {
                statusText.text = "User selected item 1 on the Context Popup";
            }
        });
    }

}
