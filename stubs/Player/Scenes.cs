// Stand-in for the Unity player: builds the launcher and popup-example scenes in code, as their .unity
// files would, with every field the scripts use wired and blank placeholder sprites.
using System;
using System.Linq;
using System.Reflection;
using Assets.ProgressBars.Scripts;
using Elnovex;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes {
    public static void Load(string scene) {
        PlayerLoop.Reset();
        if (scene == "launcher") {
            launcher();
        } else if (scene == "popup-example") {
            popupExample();
        } else {
            throw new ArgumentException("no scene " + scene);
        }
    }

    static void launcher() {
        var h = make("HashCheck", null, typeof(HashCheck)).GetComponent<HashCheck>();
        h.firstImage = sprite("firstImage");
        h.secondImage = sprite("secondImage");
        h.thirdImage = sprite("thirdImage");
        h.bgPanel = make("bgPanel", null, typeof(Image));
        h.bgPanel.GetComponent<Image>().sprite = h.firstImage;
        h.versionText = text("versionText", null, "");
        h.debugText = text("debugText", null, "");

        h.emailCanvas = make("emailCanvas", null, typeof(Canvas)).GetComponent<Canvas>();
        h.emailAddress = input("emailAddress", h.emailCanvas.transform, "E-mail address");
        h.FreeVersion = button("FreeVersion", h.emailCanvas.transform, "Free Version");
        h.PatreonVersion = button("PatreonVersion", h.emailCanvas.transform, "Patreon Version");
        h.noVersion = text("noVersion", null, "No version is available for this account.").gameObject;
        h.networkErrorText = text("networkErrorText", null, "Network error: check your internet connection.").gameObject;

        h.OverallProgressCanvas = make("OverallProgressCanvas", null, typeof(Canvas)).GetComponent<Canvas>();
        h.guiBar = bar("guiBar", h.OverallProgressCanvas.transform);
        h.guiBarPerc = text("guiBarPerc", h.OverallProgressCanvas.transform, "").gameObject;
        h.FileDownloaderCanvas = make("FileDownloaderCanvas", null, typeof(Canvas)).GetComponent<Canvas>();
        h.fileProgressBarParent = make("fileProgressBarParent", h.FileDownloaderCanvas.transform);
        h.filenameTextbox = text("filenameTextbox", h.fileProgressBarParent.transform, "");
        h.fileProgressBar = bar("fileProgressBar", h.fileProgressBarParent.transform);
        h.overallProgressBarParent = make("overallProgressBarParent", h.FileDownloaderCanvas.transform);
        h.overallProgressText = text("overallProgressText", h.overallProgressBarParent.transform, "");
        h.overallProgressBar = bar("overallProgressBar", h.overallProgressBarParent.transform);

        h.UpperLeftMenu = make("UpperLeftMenu", null, typeof(Image)).GetComponent<Image>();
        h.changeAccountButton = button("changeAccountButton", h.UpperLeftMenu.transform, "Change Account");
        h.checkFilesButton = button("checkFilesButton", h.UpperLeftMenu.transform, "Check Files");
        h.newVersionButton = button("newVersionButton", null, "New Version Available");
        h.LaunchGameButton = button("LaunchGameButton", null, "Launch Game");
        h.QuitGame = button("QuitGame", null, "Quit");
        h.PatreonUpgradeButton = button("PatreonUpgradeButton", null, "Upgrade on Patreon", "PatreonUpgradeButtonText");
        h.PatreonUpgradeButtonText = h.PatreonUpgradeButton.GetComponentInChildren<Text>();
        popupManager();
    }

    // One button per handler of ElnovexPopupExample, named after it less "Pressed".
    static void popupExample() {
        var example = make("ElnovexPopupExample", null, typeof(ElnovexPopupExample)).GetComponent<ElnovexPopupExample>();
        example.contextSprites = new[] { sprite("contextSprite0"), sprite("contextSprite1") };
        example.statusText = text("statusText", null, "");
        int row = 0;
        foreach (MethodInfo handler in typeof(ElnovexPopupExample).GetMethods().Where(m => m.Name.EndsWith("Pressed"))) {
            string name = handler.Name.Substring(0, handler.Name.Length - "Pressed".Length);
            Button b = button(name, null, name);
            b.transform.position = new Vector3(0, -40 * ++row, 0);
            b.onClick.AddListener(() => handler.Invoke(example, handler.GetParameters().Length == 0 ? null : new object[] { b.transform }));
        }
        popupManager();
    }

    // The popup library's objects; its button prefabs lie under an inactive holder, outside the running scene.
    static void popupManager() {
        // In Unity, prefabs are assets and not objects of the loaded scene. Here they are built as
        // scene objects and kept under this holder, which is made inactive.
        var prefabs = make("Prefabs", null);
        prefabs.SetActive(false);
        var popups = make("PopupManager", null, typeof(PopupManager)).GetComponent<PopupManager>();
        popups.textHighlightColor = new Color(1, 0.2f, 0);
        popups.popupPanel = make("popupPanel", null, typeof(Animator));
        popups.popupPanel.SetActive(false);
        popups.textWidget = text("textWidget", popups.popupPanel.transform, "");
        popups.inputWidget = input("inputWidget", popups.popupPanel.transform, "");
        popups.popupButtonParent = (RectTransform)make("popupButtonParent", popups.popupPanel.transform).transform;
        popups.popupButtonPrefab = button("popupButtonPrefab", prefabs.transform, "").gameObject;
        popups.contextPopupPanel = make("contextPopupPanel", null, typeof(Animator));
        popups.contextPopupPanel.SetActive(false);
        var anchor = make("ContextPopupAnchor", popups.contextPopupPanel.transform);
        popups.contextButtonParent = (RectTransform)make("contextButtonParent", anchor.transform).transform;
        popups.contextButtonPrefab = make("contextButtonPrefab", prefabs.transform, typeof(Button));
        make("ButtonSprite", popups.contextButtonPrefab.transform, typeof(Image));
    }

    static GameObject make(string name, Transform parent, params Type[] components) {
        var go = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
        go.transform.SetParent(parent, false);
        return go;
    }

    static Text text(string name, Transform parent, string value) {
        var t = make(name, parent, typeof(Text)).GetComponent<Text>();
        t.text = value;
        return t;
    }

    static Button button(string name, Transform parent, string label, string labelName = "Text") {
        var b = make(name, parent, typeof(Button)).GetComponent<Button>();
        text(labelName, b.transform, label);
        return b;
    }

    static InputField input(string name, Transform parent, string placeholder) {
        var field = make(name, parent, typeof(InputField)).GetComponent<InputField>();
        field.placeholder = text("Placeholder", field.transform, placeholder);
        return field;
    }

    static GuiProgressBarUI bar(string name, Transform parent) => make(name, parent, typeof(Image), typeof(GuiProgressBarUI)).GetComponent<GuiProgressBarUI>();

    static Sprite sprite(string name) => new Sprite { name = name };
}
