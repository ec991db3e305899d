/*
 * Drives two dialog panels from one component: a main panel whose text, optional input field and
 * numbered buttons are rebuilt by each Show call through PreparePopup and AddButton, and a context
 * panel of sprite buttons moved to a given RectTransform. Opening a panel sets its animator's open
 * flag. Closing clears the flag, and a coroutine deactivates the object once the Closed state is
 * reached. A button click hides its panel and then calls the callback that its panel's latest Show
 * call stored, passing either the button index or the input text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

namespace Elnovex
{
    public class PopupManager : ElnovexSingleton<PopupManager>
    {
        //for use by all popups
        [Tooltip("The popup panel GameObject that will be activated when popups are shown")]
        public GameObject popupPanel;

        [Tooltip("The RectTransform in the popup panel that buttons will be parented to when they are instantiated")]
        public RectTransform popupButtonParent;

        [Tooltip("The prefab that will be instantiated when buttons are added to the popup panel")]
        public GameObject popupButtonPrefab;

        [Tooltip("The Text component that holds the main text of the popup panel")]
        public Text textWidget;

        [Tooltip("The InputField component that will be used for input popups")]
        public InputField inputWidget;

        [Tooltip("A highlight text color that can be universally adjusted across all popup text. Highlight your text by using the <color=highlight> tag")]
        public Color textHighlightColor;


        //for use by context popups
        [Tooltip("The context popup panel GameObject that will be activated when context popups are shown")]
        public GameObject contextPopupPanel;

        [Tooltip("The RectTransform in the context popup panel that buttons will be parented to when they are instantiated")]
        public RectTransform contextButtonParent;

        [Tooltip("The prefab that will be instantiated when buttons are added to the context popup panel")]
        public GameObject contextButtonPrefab;


        /// <summary>
        /// Hashed once in Awake so every open or close sets the bool by ID rather than by string.
        /// </summary>
        protected int openParamID;  //hashID of animator parameter that gets triggered on transitions
        protected RectTransform contextPopupAnchor; //the anchor in the context canvas that the context popup will be placed relative to (in screen space, that is at the mouse position when a context popup is summoned)

        /// <summary>
        /// Every main popup's Show call overwrites it; context popups keep their own.
        /// </summary>
        protected UnityAction<int> callbackMethod;  //the method that will handle button presses on the popup
        protected UnityAction<int> contextCallbackMethod;  //the method that will handle button presses on the context popup
        /// <summary>
        /// Set only for input popups; when it is non-null, ButtonPressed sends the field's text and
        /// skips callbackMethod entirely.
        /// </summary>
        protected UnityAction<string> inputCallbackMethod;  //the method that will receive the input text of input popups


        protected override void Awake()
        {
            base.Awake();
            openParamID = Animator.StringToHash("open");    //get the hash ID of the parameter for opening/closing panels
            // Fails if the context panel has no child, or if its first child is not a
            // RectTransform, because the cast is unchecked.
            contextPopupAnchor = (RectTransform)contextPopupPanel.transform.GetChild(0);    //the popup anchor will be the first child of the panel (can be adjusted with the ContextPopupAnchor anchor position)
        }


        //parametric popups
        public void ShowPopup(string text) { ShowPopup(text, null); }
        /// <summary>
        /// Defaults the single button's label to OK; that button reports index 0 to the callback.
        /// </summary>
        public void ShowPopup(string text, UnityAction<int> callbackMethod) { ShowPopup(text, "OK", callbackMethod); }
        public void ShowPopup(string text, string buttonText, UnityAction<int> callbackMethod)
        {
            // PreparePopup must run before AddButton because it hides the button parent, and the
            // first AddButton call shows it again.
            PreparePopup(text, callbackMethod);

            AddButton(0, buttonText);
            //this one is fairly simple, don't have to do anything different
        }
        public void ShowPopup(string text, string button1Text, string button2Text, UnityAction<int> callbackMethod)
        {
            PreparePopup(text, callbackMethod);

            //parameters are assumed to be correct, don't have to do error-checking at runtime

            AddButton(0, button1Text);
            // Indices follow argument order, so pressing the second button passes 1 to the
            // callback.
            AddButton(1, button2Text);
        }
        public void ShowPopup(string text, string button1Text, string button2Text, string button3Text, UnityAction<int> callbackMethod)
        {
            PreparePopup(text, callbackMethod);

            AddButton(0, button1Text);
            AddButton(1, button2Text);
            AddButton(2, button3Text);
        }
        public void ShowLoadingScreen(string loadingText)
        {
            // No AddButton call follows, so the button parent stays hidden and the user cannot
            // close this panel; it stays up until HidePopup is called.
            PreparePopup(loadingText, null);

            //this is a permanent popup, will have to be taken down manually
        }

        //input popup
        public void ShowInputPopup(string mainText, string placeholderPrompt, string defaultInputText, string buttonText, UnityAction<string> callbackMethod)
        {
            // A UnityAction<string> passed as a Delegate lands in inputCallbackMethod, so the
            // button press delivers the field's text instead of index 0.
            PreparePopup(mainText, callbackMethod);

            AddButton(0, buttonText);

            //show input widget, set its placeholder text and default value
            inputWidget.gameObject.SetActive(true);
            // Overwrites whatever text a previous input popup left in the field.
            inputWidget.text = defaultInputText;
            ((Text)inputWidget.placeholder).text = placeholderPrompt;
        }

        //popups are not reusable, calling this method will eviscerate a popup
        public void HidePopup()
        {
            //remove all buttons
            foreach (RectTransform rt in popupButtonParent)
            {
                // Destroy takes effect at the end of the frame, so buttons added later in the same
                // frame by a callback are not in this loop and survive.
                Destroy(rt.gameObject);
            }

            // The text and input field are left as they are; the next PreparePopup resets them.
            ClosePanel(popupPanel);
        }


        //context popup
        public void ShowContextPopup(RectTransform rt, Sprite[] buttonSprites, UnityAction<int> callbackMethod)
        {
            //add all the stuff lol
            for (int i = 0; i < buttonSprites.Length; i++)
            {
                // Each button captures its loop index i, so the callback's argument matches the
                // sprite's position in buttonSprites.
                AddContextButton(i, buttonSprites[i]);
            }

            //relocate the popup anchor
            contextPopupAnchor.position = rt.position;

            //show it
            OpenPanel(contextPopupPanel);

            //bind callback method
            contextCallbackMethod = callbackMethod;
        }
        public void HideContextPopup()
        {
            //get rid of buttons
            foreach (RectTransform rt in contextButtonParent)
            {
                Destroy(rt.gameObject);
            }

            // Like HidePopup, this clears the buttons first and then starts the animated close.
            ClosePanel(contextPopupPanel);
        }


        //utility methods

        //narrow down correct callback method to invoke later, ensure original state of popup
        protected void PreparePopup(string text, Delegate callbackMethod)
        {
            //reset stuff
            popupButtonParent.gameObject.SetActive(false);
            // Hidden by default, so only ShowInputPopup, which reactivates it, shows the field.
            inputWidget.gameObject.SetActive(false);

            //update text
            textWidget.text = text.Replace("<color=highlight>", ColorToRichTextTag(textHighlightColor));

            //show popup
            OpenPanel(popupPanel);

            //determine proper callback methods to bind to 
            //(implemented types can have explicit conversion operators to derived types
            //overridden ==, destructors, overridden equality comparers, etc
            //so always use is && as for any type of safe casting
            this.callbackMethod = null;
            // Both are cleared first, so a null or unmatched delegate leaves no stale callback;
            // ShowLoadingScreen's null leaves both null.
            inputCallbackMethod = null;

            if (callbackMethod is UnityAction<int>)
            {
                // The is check guarantees the as cast succeeds here.
                this.callbackMethod = callbackMethod as UnityAction<int>;
            }
            else if (callbackMethod is UnityAction<string>)
            {
                inputCallbackMethod = callbackMethod as UnityAction<string>;
            }
        }

        //html color to rich text tag
        protected string ColorToRichTextTag(Color c)
        {
            // For a highlight of (1, 0.2, 0), this gives 255, 51 and 0, and the return builds
            // <color=#FF3300>; alpha is ignored.
            int iR = Mathf.RoundToInt(255 * c.r);   //rgb colors are between 0 and 1
            int iG = Mathf.RoundToInt(255 * c.g);   //convert them to integers (bytes), 0-255
            int iB = Mathf.RoundToInt(255 * c.b);

            //convert to hex string and then to actual html color string
            return "<color=#" + iR.ToString("X2") + iG.ToString("X2") + iB.ToString("X2") + ">";
        }

        //spawn a button to the popup panel
        protected void AddButton(int buttonIndex, string buttonText)
        {
            //show the parent
            if (!popupButtonParent.gameObject.activeSelf)
            {
                // Only the first AddButton call of a popup flips this back on, after PreparePopup
                // turned it off.
                popupButtonParent.gameObject.SetActive(true);
            }

            //instantiate prefab
            //spawn button as child to parent, set its text and callback listener
            GameObject buttonObject = Instantiate(popupButtonPrefab);
            // Passing false keeps the prefab's local position, rotation and scale instead of
            // preserving its world placement, so it lays out under the parent.
            buttonObject.transform.SetParent(popupButtonParent, false);
            buttonObject.GetComponentInChildren<Text>().text = buttonText;
            // The delegate captures this call's buttonIndex, so each button reports its own index
            // rather than a shared value.
            buttonObject.GetComponent<Button>().onClick.AddListener(delegate { ButtonPressed(buttonIndex); });
        }

        //spawn a button to the context popup panel
        protected void AddContextButton(int buttonIndex, Sprite buttonSprite)
        {
            //instantiate prefab, attach it to parent
            GameObject buttonObject = Instantiate(contextButtonPrefab);
            buttonObject.transform.SetParent(contextButtonParent, false);

            //set button sprite, assign callback method
            buttonObject.transform.Find("ButtonSprite").GetComponent<Image>().sprite = buttonSprite;
            // Requires a child named ButtonSprite with an Image on the prefab; the captured index
            // is passed to ContextButtonPressed.
            buttonObject.GetComponent<Button>().onClick.AddListener(delegate { ContextButtonPressed(buttonIndex); });
        }

        //activate a panel, open it if it has animator behavior
        protected void OpenPanel(GameObject panel)
        {
            Animator panelAnimator = panel.GetComponent<Animator>();

            // The panel is activated before the flag is set, so its animator is running when it
            // receives the change.
            panel.SetActive(true);

            if (panelAnimator != null)
            {
                //enable parameter to initiate a transition into the open animation
                panelAnimator.SetBool(openParamID, true);
            }
        }

        //deactivate a panel, close it if it has animator behavior
        protected void ClosePanel(GameObject panel)
        {
            // Hiding a panel that is already inactive does nothing and starts no coroutine.
            if (!panel.activeSelf) { return; } //if panel not active, don't do anything

            Animator panelAnimator = panel.GetComponent<Animator>();

            if (panelAnimator != null)
            {
                //disable parameter to initiate a transition into the close animation
                panelAnimator.SetBool(openParamID, false);

                //start deactivation coroutine
                StartCoroutine(DeactivateAfterTransition(panelAnimator));
            }
            else
            {
                // Panels without an Animator disappear immediately.
                panel.SetActive(false);
            }
        }

        //disable panel object (set inactive) after a transition (because if the transition is too short, this won't work on its own due to an unity issue)
        protected IEnumerator DeactivateAfterTransition(Animator panelAnimator)
        {
            bool closedStateReached = false;    //transition went to closed state
            bool wantToClose = true;            //open is still false (i.e., we still want to close)

            while (!closedStateReached && wantToClose)  //loop until the closed state is reached or closing is no longer wanted
            {
                //don't want to evaluate at this current point, because this code might run faster than the transition has started.
                //the part after this not statement wouldn't know
                //another approach of just checking it one frame later would also run the risk of the transition starting and ending between frames,
                //so just do the check for these 2 conditions in the next frame if the current transition is complete
                if (!panelAnimator.IsInTransition(0))
                {
                    // The state must be named exactly Closed in layer 0; otherwise this never
                    // becomes true and the loop only ends when the panel is reopened.
                    closedStateReached = panelAnimator.GetCurrentAnimatorStateInfo(0).IsName("Closed");
                }

                // If OpenPanel set the flag back to true in the meantime, the loop exits without
                // deactivating, so a quick reopen is not undone.
                wantToClose = !panelAnimator.GetBool(openParamID);  //in case the close transition gets initiated again

                // Waits one frame between checks.
                yield return null;
            }

            if (wantToClose)    //ended because the exit state was reached and not because the open state was initiated again
            {
                panelAnimator.gameObject.SetActive(false);  //disable panel object
            }
        }

        //listener for popup buttons
        public void ButtonPressed(int buttonIndex)
        {
            // The panel is hidden before invoking the callback, so a callback that shows another
            // popup reopens it: OpenPanel sets the flag again, and the pending close coroutine
            // exits without deactivating.
            HidePopup();

            if (inputCallbackMethod != null)    //if the callback method takes in a string, just fire it up with the input fields text value
            {
                // The text is still intact here because HidePopup never touches the input widget.
                inputCallbackMethod(inputWidget.text);
                return;
            }

            //just invoke callback method if avail
            if (callbackMethod != null)
            {
                callbackMethod(buttonIndex);
            }
        }

        //listener for context popup buttons
        public void ContextButtonPressed(int buttonIndex)
        {
            // The panel is closed first, so a callback that opens a new context popup adds its
            // buttons after this one's have been queued for destruction.
            HideContextPopup();

            //just invoke callback method if avail
            if (contextCallbackMethod != null)
            {
                contextCallbackMethod(buttonIndex);
            }
        }
    }
}
