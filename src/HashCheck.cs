/*
 * Runs a game launcher. It signs in an account, asks a server which game version that account may
 * install, downloads that version's hash list, checks local files by MD5, and downloads again any
 * file that is missing or differs before it lets the user start the game. The installerMode string
 * drives the whole flow: Update reads it every frame and starts the coroutine or worker thread for
 * the current step, and each step writes the next mode when it ends. Progress is kept in files in
 * the working directory: user.dat holds the account, ver.dat the installed version, hashfile.txt
 * the list, and hc.dat a "1" once every file has passed a check. Most network failures switch to
 * "no internet", which still allows launching an install that was already verified.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
using Elnovex;
using Assets.ProgressBars.Scripts;

public class HashCheck : MonoBehaviour {
    public Text modeText;
    /// <summary>
    /// Set by any failed request; it also lets Update run the state machine when the startup
    /// message could not be fetched, and it shows the network error text in every UI layout.
    /// </summary>
    private bool noInternet = false;
    private bool noVersionAvailable = false;
    /// <summary>
    /// Becomes true only after the startup message arrives; Update uses it to show that message
    /// once when the installer is disabled.
    /// </summary>
    private bool gotActiveMessage = false;

    private int debugCount = 0;
    public GameObject debugPanel;
    public Text debugText;

    /// <summary>
    /// Current step of the state machine. "autologin" matches no branch in Update, so nothing runs
    /// until a coroutine or a button replaces it. Words ending in "ing" mark a step already in
    /// progress so the same work is not started again on the next frame.
    /// </summary>
    private string installerMode = "autologin";

    /// <summary>
    /// "-1" means nothing is installed; Update hides the version label while this parses below
    /// zero.
    /// </summary>
    string localVersion = "-1";
    /// <summary>
    /// Highest version the server allows for the signed-in account; "0" from the server means none.
    /// </summary>
    string maxAvailableVersion = "-1";

    /// <summary>
    /// Version being installed or verified; it is also the folder name under baseURL that files are
    /// fetched from.
    /// </summary>
    private string versionNumber = "";
    /// <summary>
    /// Highest version offered to any tier; setUI("ready") compares it with maxAvailableVersion to
    /// decide whether to show the upgrade button.
    /// </summary>
    private string maxTierVersion = "";
    /// <summary>
    /// Read back from user.dat with its trailing newline, which is why each request trims it.
    /// </summary>
    private string email = "";
    public Text hashReaderStatusOut;
    public Text hashCheckerStatusOut;
    public Text hashlines;
    int fileStatus = 0;
    public Sprite[] contextSprites;

    public Text statusText;
    public Text versionText;

    public Canvas emailCanvas;
    public InputField emailAddress;
    public Button FreeVersion;
    public Button PatreonVersion;

    public GameObject noVersion;
    public GameObject networkErrorText;

    public Canvas OverallProgressCanvas;
    public GuiProgressBarUI guiBar;
    public GameObject guiBarText;
    public GameObject guiBarPerc;
    /// <summary>
    /// Each entry maps a relative path to its lowercase hex MD5 and its size in bytes, filled by
    /// hashReader and read by the checker, the downloader and the progress display.
    /// </summary>
    private Dictionary<string, Tuple<string, long>> filesFromHashfile = new Dictionary<string, Tuple<string, long>>();
    private Dictionary<string, Tuple<string, long>> filesFailed = new Dictionary<string, Tuple<string, long>>();
    /// <summary>
    /// Counts only the entries that pass the folder check and serves as the denominator of the
    /// overall verification bar.
    /// </summary>
    private int hashFileLines;

    public Canvas FileDownloaderCanvas;
    public GameObject fileProgressBarParent;
    public Text filenameTextbox;
    public GuiProgressBarUI fileProgressBar;
    public Text overallProgressText;
    public GuiProgressBarUI overallProgressBar;
    public GameObject overallProgressBarParent;
    private string currentHashFile = "";
    private string currentFile = "";
    /// <summary>
    /// Queue of paths still to fetch; downloadFiles works only on index 0 and removes it once its
    /// hash matches.
    /// </summary>
    private List<string> filesToDownload = new List<string>();
    private List<string> success = new List<string>();
    private int total = 0;
    /// <summary>
    /// Sum of the hash-file sizes of every file that failed the check; it is the 100% mark of the
    /// download percentage.
    /// </summary>
    private long totalBytesToGet = 0;
    private long totalBytesGotten = 0;
    private long currentBytes = 0;
    private int FileDownloaderStatus = 0;
    /// <summary>
    /// Counts failed requests and bad hashes in downloadFiles; a seventh failure stops the loop.
    /// </summary>
    private int errors = 0;

    public Image UpperLeftMenu;
    public Button changeAccountButton;
    public Button checkFilesButton;
    public Button newVersionButton;
    public Button LaunchGameButton;
    public Button QuitGame;
    public Button PatreonUpgradeButton;
    public Text PatreonUpgradeButtonText;

    public Sprite firstImage;
    public Sprite secondImage;
    public Sprite thirdImage;
    public GameObject bgPanel;
    private int curImage = 1;
    /// <summary>
    /// Real time of the last background change, used to rotate the background every ten seconds.
    /// </summary>
    private float changedImage = 0;
    /// <summary>
    /// Stays false until the startup message allows the installer; while it and noInternet are both
    /// false, Update only shows that message.
    /// </summary>
    private bool installerEnabled = false;

    /// <summary>
    /// Empty until getBaseUrl succeeds; the Update branches that fetch or check files wait on a
    /// non-empty value.
    /// </summary>
    private string baseURL = "";
    private string globalMessage = "";
    private bool shownGlobalMessage = false;

    Thread hashReaderThread;
    Thread hashCheckerThread;
    Thread fileDownloaderThread;
    /// <summary>
    /// Kept in a field so Update can read its downloadProgress each frame while downloadFiles waits
    /// on it.
    /// </summary>
    private UnityWebRequest filewww;

    private void debugLog(string textString) {
        // Opens in append mode, so each call adds one line; Start deletes the file so each run
        // begins with an empty log.
        StreamWriter debugLogSW = new StreamWriter("debug.log", true);
        debugLogSW.WriteLine(DateTime.Now.ToString() + " : " + installerMode + " : " + textString);
        debugLogSW.Close();
    }

    void addListeners() {
        debugLog("Adding Listeners");

        // Both sign-in buttons only record the account and set "get hash"; Update does the rest.
        FreeVersion.GetComponent<Button>().onClick.AddListener(setFreeHash);
        PatreonVersion.GetComponent<Button>().onClick.AddListener(setPatreonHash);
        PatreonUpgradeButton.GetComponent<Button>().onClick.AddListener(sendToPatreon);
        QuitGame.onClick.AddListener(quitGame);
        changeAccountButton.onClick.AddListener(changeAccount);
        checkFilesButton.onClick.AddListener(checkFiles);
        newVersionButton.onClick.AddListener(updateVersion);
        LaunchGameButton.GetComponent<Button>().onClick.AddListener(launchGame);

        debugLog("Finished - Adding Listeners");
    }

    IEnumerator getBaseUrl() {
        debugLog("Getting Base URL");
        // The response body is used as given as the root for every version folder, as
        // baseURL/version/file.
        UnityWebRequest www = UnityWebRequest.Get("https://launcher.example/utest/tgo/basedir.php");
        www.timeout = 10;
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError) {
            debugLog("Getting Base URL - Connection Error");
            noInternet = true;
            installerMode = "no internet";
        } else {
            baseURL = www.downloadHandler.text;
            debugLog("Getting Base URL - Success");
        }
    }

    IEnumerator getActiveMessage() {
        debugLog("Getting Message");
        UnityWebRequest www = UnityWebRequest.Get("http://launcher.example/utest/tgo/message.php");
        www.timeout = 10;
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError) {
            debugLog("Getting Message - Connection Error");
            noInternet = true;
            installerMode = "no internet";
        } else {
            debugLog("Getting Message - Success");
            // The first character of the reply is a flag and the rest is the message: "0" keeps
            // the installer disabled, anything else enables it. A reply of one character or less
            // enables the installer with no message.
            if(www.downloadHandler.text.Length > 1) {
                if (www.downloadHandler.text.Substring(0, 1) != "0") {
                    installerEnabled = true;
                }
                globalMessage = www.downloadHandler.text.Substring(1);
                debugLog("Message: "+ globalMessage);
            } else {
                installerEnabled = true;
                debugLog("Getting Message - Installer enabled");
            }
            gotActiveMessage = true;
        }
    }

    IEnumerator getMaxTierVersion() {
        debugLog("Getting Max Tier Version");
        UnityWebRequest www = UnityWebRequest.Get("http://launcher.example/utest/tgo/maxVer.php");
        www.timeout = 10;
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError) {
            debugLog("Getting Max Tier Version - Connection Error");
            noInternet = true;
            installerMode = "no internet";
        } else {
            debugLog("Getting Max Tier Version - SUCCESS");
            maxTierVersion = www.downloadHandler.text;
            // Sets only the button label; setUI decides whether the button is shown.
            PatreonUpgradeButtonText.text = "Upgrade to v" + maxTierVersion + " on Patreon";
            debugLog("Got Max Tier Version");
        }
    }

    /// <summary>
    /// Runs at startup when an account is already saved. It decides whether the installed copy can
    /// be used as it is or whether the new flow must run, comparing the server's allowed version
    /// with ver.dat.
    /// </summary>
    IEnumerator checkPatreonEmailStart() {
        debugLog("Checking Email (START)");
        if (File.Exists("ver.dat")) {
            StreamReader localVersionDatSR = new StreamReader("ver.dat");
            localVersion = localVersionDatSR.ReadToEnd();
            debugLog("Checking Email (START) - current version " + localVersion);
            localVersionDatSR.Close();
        }

        UnityWebRequest www = UnityWebRequest.Get("https://cdn.example/check/tgo/hnltc.php?eacnlt=" + UnityWebRequest.EscapeURL(email.Trim()));
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError) {
            debugLog("Checking Email (START) - Connection Error");
            installerMode = "no internet";
            noInternet = true;
        } else {
            debugLog("Checking Email (START) - SUCCESS : " + www.downloadHandler.text);
            maxAvailableVersion = www.downloadHandler.text;
            if (maxAvailableVersion == "0") {
                debugLog("Checking Email (START) - No version available");
                installerMode = "no version available";
                noVersionAvailable = true;
            } else {
                debugLog("Checking Email (START) - Compare " + maxAvailableVersion + " >= " + localVersion);
                // Example: allowed 1.2 and installed 1.1 leads here, and a verified hc.dat still
                // gives "ready" on 1.1, after which setUI offers or starts the update. Allowed 1.0
                // with 1.1 installed skips to the else branch and keeps 1.1 without asking.
                if (float.Parse(maxAvailableVersion, System.Globalization.CultureInfo.InvariantCulture) >= float.Parse(localVersion, System.Globalization.CultureInfo.InvariantCulture)) {
                    debugLog("Checking Email (START) - Compare true");
                    if (File.Exists("hc.dat")) {
                        StreamReader hcfStreamReader = new StreamReader("hc.dat");
                        // Only the first character matters; hc.dat is written as "1" plus a
                        // newline once every file has matched.
                        if (hcfStreamReader.ReadToEnd().Substring(0, 1) == "1") {
                            debugLog("Checking Email (START) - Local version ready");
                            versionNumber = localVersion;
                            installerMode = "ready";
                        } else {
                            debugLog("Checking Email (START) - Local version not ready - downloading");
                            versionNumber = maxAvailableVersion;
                            installerMode = "get hash";
                        }
                        hcfStreamReader.Close();
                    } else {
                        debugLog("Checking Email (START) - downloading");
                        // versionNumber stays empty here; checkPatreonEmail sets it when the "get
                        // hash" step runs.
                        installerMode = "get hash";
                    }
                } else {
                    debugLog("Checking Email (START) - Local version ready");
                    versionNumber = localVersion;
                    installerMode = "ready";
                }
            }
        }
        debugLog("Checking Email (START) - Completed");
    }

    /// <summary>
    /// Starts the base URL, message and tier requests at once. None of them blocks the frame, so
    /// the state machine waits on their fields instead.
    /// </summary>
    void Start() {
        if (File.Exists("debug.log")) {
            File.Delete("debug.log");
        }

        StartCoroutine(getBaseUrl());
        Screen.fullScreen = false;
        Screen.SetResolution(800, 480, false);
        debugLog("DPI: " + Screen.dpi);
        // Screens above 96 DPI get the larger 1280x720 window; others keep 800x480.
        if (Screen.dpi > 96) {
            Screen.SetResolution(1280, 720, false);
        } else {
            Screen.SetResolution(800, 480, false);
        }

        StartCoroutine(getActiveMessage());
        addListeners();
        setUI("blank");
        debugLog("Starting...");
        // Both sign-in buttons begin disabled; the login layout enables the paid one once an
        // address is typed.
        PatreonVersion.interactable = false;
        FreeVersion.interactable = false;

        if (File.Exists("user.dat")) {
            debugLog("Start: user.dat exists. Reading..");
            installerMode = "autologin";
            emailCanvas.gameObject.SetActive(false);
            StreamReader userdatSR = new StreamReader("user.dat");
            email = userdatSR.ReadToEnd();
            userdatSR.Close();
            StartCoroutine(checkPatreonEmailStart());
        } else {
            debugLog("Start: Prompting Login");
            installerMode = "login";
        }
        StartCoroutine(getMaxTierVersion());
    }

    /// <summary>
    /// Saves the literal account "FREE", which checkPatreonEmail sends to the server like an email
    /// address.
    /// </summary>
    void setFreeHash() {
        email = "FREE";

        // File.Delete does not throw when the file is absent, so this is harmless on a first
        // login.
        File.Delete("user.dat");
        StreamWriter emailFileSW = new StreamWriter("user.dat", false);
        emailFileSW.WriteLine("FREE");
        emailFileSW.Close();
        installerMode = "get hash";
    }

    void setPatreonHash() {
        email = emailAddress.text;

        File.Delete("user.dat");
        StreamWriter emailFileSW = new StreamWriter("user.dat", false);
        emailFileSW.WriteLine(emailAddress.text);
        emailFileSW.Close();
        installerMode = "get hash";
    }

    /// <summary>
    /// Asks the server which version the account may use and moves to "download hash". It first
    /// sets "getting hash" before its first yield, which runs inside StartCoroutine, so Update does
    /// not start a second check on the next frame.
    /// </summary>
    IEnumerator checkPatreonEmail() {
        debugLog("Checking Email");
        installerMode = "getting hash";
        UnityWebRequest www = UnityWebRequest.Get("https://cdn.example/check/tgo/hnltc.php?eacnlt=" + UnityWebRequest.EscapeURL(email.Trim()));
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError) {
            debugLog("Checking Email - Connection Error");
            debugText.text = "Network Error\n" + debugText.text;
            installerMode = "no internet";
            noInternet = true;
        } else {
            debugLog("Checking Email - SUCCESS");
            versionNumber = www.downloadHandler.text;
            if (versionNumber == "0") {
                debugLog("Checking Email - No version available");
                installerMode = "no version available";
                noVersionAvailable = true;
            } else {
                debugLog("Checking Email - " + versionNumber);
                maxAvailableVersion = versionNumber;
                debugLog("Checking Email - compare " + versionNumber + " < " + localVersion);
                // A lower allowed version means a downgrade. The popup's answer decides the mode,
                // and until it is answered the mode stays "getting hash" and nothing else runs.
                if (float.Parse(versionNumber, System.Globalization.CultureInfo.InvariantCulture) < float.Parse(localVersion, System.Globalization.CultureInfo.InvariantCulture)) {
                    debugLog("Checking Email - Current version higher");
                    ElnovexSingleton<PopupManager>.instance.ShowPopup("Currently installed version is higher. Would you like to downgrade?", "Yes", "No", (int responseIndex) => {
                        // Index 0 is the first button, "Yes".
                        if (responseIndex == 0) {
                            installerMode = "download hash";
                        } else {
                            installerMode = "ready";
                        }
                    });
                } else {
                    debugLog("Checking Email - Completed");
                    installerMode = "download hash";
                }
            }
        }
        debugLog("Checking Email - Complete");
    }

    /// <summary>
    /// Fetches baseURL/version/hashfile.txt, saves it, records the version in ver.dat and passes
    /// control to the reader.
    /// </summary>
    IEnumerator downloadHash() {
        debugLog("Downloading Hash");
        installerMode = "downloading hash";

        UnityWebRequest www = UnityWebRequest.Get(baseURL + "/" + versionNumber + "/hashfile.txt");
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError) {
            debugLog("Downloading Hash - Connection Error");
            noInternet = true;
            installerMode = "no internet";
        } else {
            debugLog("Downloading Hash - SUCCESS");
            StreamWriter hashFileWriter = new StreamWriter("hashfile.txt", false);
            hashFileWriter.Write(www.downloadHandler.text);
            hashFileWriter.Close();
            localVersion = versionNumber;
            StreamWriter localVersionDatSW = new StreamWriter("ver.dat", false);
            localVersionDatSW.Write(versionNumber);
            localVersionDatSW.Close();

            // Deleting the verified marker means that an interrupted update is not treated as
            // complete on the next start.
            File.Delete("hc.dat");

            installerMode = "read hash";
        }
        debugLog("Downloading Hash - Complete");
    }

    /// <summary>
    /// Runs on a worker thread. It parses hashfile.txt into filesFromHashfile and counts the
    /// accepted lines. If the list is missing it calls checkFiles, which goes back to "download
    /// hash".
    /// </summary>
    void hashReader() {
        installerMode = "reading hash";
        hashFileLines = 0;
        if (!File.Exists("hashfile.txt")) {
            checkFiles();
            return;
        }

        using (StreamReader streamReader = new StreamReader("hashfile.txt")) {
            filesFromHashfile = new Dictionary<string, Tuple<string, long>>();
            while (!streamReader.EndOfStream) {
                var line = streamReader.ReadLine();
                // Lines have the form path:md5:size and are split at every colon, so a path must
                // not contain one. A repeated path keeps the last entry but is counted twice.
                string[] parts = line.Split(':');
                if (!isInsideInstallFolder(parts[0])) {
                    debugLog("Reading Hash - Skipping entry outside install folder (" + parts[0] + ")");
                    continue;
                }
                hashFileLines++;
                filesFromHashfile[parts[0]] = Tuple.Create(parts[1], Convert.ToInt64(parts[2]));
            }
        }
        installerMode = "check hash";
    }

    /// <summary>
    /// Resolves the path against the working directory and accepts it only if the result stays
    /// inside it. The added separator stops a sibling such as "Game2" from matching "Game". Paths
    /// that cannot be resolved are refused.
    /// </summary>
    private static bool isInsideInstallFolder(string relativePath) {
        try {
            string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, relativePath));
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// Runs on a worker thread. Every listed file is hashed; missing or different files go into
    /// filesFailed with their sizes added to totalBytesToGet, and the mode becomes "download files"
    /// or, when none failed, "ready" with hc.dat written.
    /// </summary>
    void hashChecker() {
        installerMode = "checking hash";
        totalBytesToGet = 0;
        totalBytesGotten = 0;
        errors = 0;
        filesFailed = new Dictionary<string, Tuple<string, long>>();
        success = new List<string>();

        foreach (KeyValuePair<string, Tuple<string, long>> entry in filesFromHashfile) {
            total++;
            using (var md5 = MD5.Create()) {
                if (File.Exists(entry.Key)) {
                    using (var stream = File.OpenRead(entry.Key)) {
                        currentHashFile = entry.Key;
                        String hash = entry.Value.Item1;
                        // Formats the digest as lowercase hex without dashes, the form the hash
                        // list uses.
                        var newHash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                        if (newHash == hash) {
                            success.Add(entry.Key);
                        } else {
                            debugLog("Checking Hash - File Failed (" + entry.Key + ")");
                            filesFailed[entry.Key] = Tuple.Create(entry.Value.Item1, entry.Value.Item2);
                            totalBytesToGet += entry.Value.Item2;
                        }
                    }
                } else {
                    filesFailed[entry.Key] = Tuple.Create(entry.Value.Item1, entry.Value.Item2);
                    totalBytesToGet += entry.Value.Item2;
                }
            }
        }
        if (filesFailed.Count > 0) {
            debugLog("Checking Hash - File must be downloaded (" + filesFailed.Count + ")");
            addFilesToDownloader();
            installerMode = "download files";
        } else {
            debugLog("Checking Hash - SUCCESS, nothing to do");
            StreamWriter hcDatWriter = new StreamWriter("hc.dat", false);
            hcDatWriter.WriteLine("1");
            hcDatWriter.Close();
            installerMode = "ready";
        }

        debugLog("Checking Hash - Completed");
    }

    /// <summary>
    /// Copies the failed paths into the download queue in dictionary order, without duplicates.
    /// </summary>
    void addFilesToDownloader() {
        debugLog("Adding files to download");
        filesToDownload = new List<string>();
        foreach (KeyValuePair<string, Tuple<string, long>> entry in filesFailed) {
            bool Exists = false;
            foreach (string strCurrent in filesToDownload) {
                if (strCurrent == entry.Key) {
                    Exists = true;
                }
            }
            if (!Exists) {
                filesToDownload.Add(entry.Key);
            }
        }
        debugLog("Files added to download");
    }

    /// <summary>
    /// Downloads the head of the queue, writes it, checks it against the listed hash, and removes
    /// it only on a match, so a bad file is retried at once. It ends at "ready" when the queue is
    /// empty, or at "no internet" after more than five errors.
    /// </summary>
    IEnumerator downloadFiles() {
        debugLog("Downloading Files");
        installerMode = "downloading files";
        while (filesToDownload.Count > 0 && FileDownloaderStatus == 0 && errors <= 5) {
            currentFile = filesToDownload[0];
            // The first two characters of each path are dropped. For example ".\data\a.bin" gives
            // the URL part "data/a.bin" and the folder "data". For ".\a.bin" the last backslash is
            // at index 1, the length comes out negative and no folder is created.
            string url = filesToDownload[0].Substring(2).Replace("\\", "/");
            if ((filesToDownload[0].LastIndexOf("\\") - 2) >= 0) {
                string path = filesToDownload[0].Substring(2, filesToDownload[0].LastIndexOf("\\") - 2);
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }
            }
            filewww = new UnityWebRequest(baseURL + "/" + versionNumber + "/" + url);

            filewww.downloadHandler = new DownloadHandlerBuffer();

            yield return filewww.SendWebRequest();

            if (filewww.isNetworkError || filewww.isHttpError) {
                debugLog("Downloading Files - Connection Error Encountered (" + url + ")");
                errors++;
            } else {
                byte[] results = filewww.downloadHandler.data;
                File.WriteAllBytes(filesToDownload[0], results);
            }
            // The hash is checked even after a failed request, because an older copy of the file
            // may still be on disk.
            using (var md5 = MD5.Create()) {
                if (File.Exists(filesToDownload[0])) {
                    using (var stream = File.OpenRead(filesToDownload[0])) {
                        String hash = filesFromHashfile[filesToDownload[0]].Item1;
                        var newHash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                        if (newHash == hash) {
                            success.Add(filesToDownload[0]);
                            totalBytesGotten += filesFromHashfile[filesToDownload[0]].Item2;
                            filesToDownload.Remove(filesToDownload[0]);
                        } else {
                            debugLog("Downloading Files - Hash check failed on file (" + filesToDownload[0] + ")");
                            // A failed request was already counted above, so only a bad file that
                            // did download adds an error here.
                            if (!filewww.isNetworkError && !filewww.isHttpError) {
                                errors++;
                            }
                            filesFailed[filesToDownload[0]] = Tuple.Create(filesFromHashfile[filesToDownload[0]].Item1, filesFromHashfile[filesToDownload[0]].Item2);
                        }
                    }
                } else {
                    debugLog("Downloading Files - Failed to write file (" + filesToDownload[0] + ")");
                    filesFailed[filesToDownload[0]] = Tuple.Create(filesFromHashfile[filesToDownload[0]].Item1, filesFromHashfile[filesToDownload[0]].Item2);
                }
            }
        }
        // Example: six failures raise errors to 6 and stop the loop, and the file still at index 0
        // is logged.
        if (errors > 5) {
            debugLog("Downloading Files - Unable to reach file (" + filesToDownload[0] + ")");
            noInternet = true;
            installerMode = "no internet";
        } else if (filesToDownload.Count == 0) {
            StreamWriter hcDatWriter = new StreamWriter("hc.dat", false);
            hcDatWriter.WriteLine("1");
            hcDatWriter.Close();
            debugLog("Downloading Files - Completed");
            installerMode = "ready";
        }
    }

    /// <summary>
    /// Removes every saved file and list so the next account starts from nothing at the login
    /// screen.
    /// </summary>
    void changeAccount() {
        debugLog("Installer Files Reset (Change Account)");
        filesFailed = new Dictionary<string, Tuple<string, long>>();
        success = new List<string>();
        filesToDownload = new List<string>();

        File.Delete("user.dat");
        File.Delete("hc.dat");
        File.Delete("ver.dat");
        File.Delete("hashfile.txt");


        installerMode = "login";
    }

    /// <summary>
    /// Forces a full verification: the list is fetched again for the current versionNumber and
    /// every file is checked again.
    /// </summary>
    void checkFiles() {
        debugLog("Hash Check Reset");
        /* Remove Approved File */
        if (File.Exists("hc.dat")) {
            File.Delete("hc.dat");
        }
        if (File.Exists("hashfile.txt")) {
            File.Delete("hashfile.txt");
        }

        filesFailed = new Dictionary<string, Tuple<string, long>>();
        success = new List<string>();
        filesToDownload = new List<string>();

        installerMode = "download hash";
    }

    /// <summary>
    /// Runs the server check again; setUI("ready") also calls this for small version steps.
    /// </summary>
    void updateVersion() {
        installerMode = "get hash";
    }

    /// <summary>
    /// Shows or hides the panels for one layout. It is called every frame from Update, so each call
    /// sets everything again from the current fields.
    /// </summary>
    void setUI(string UIMode) {
        if (UIMode == "blank") {
            FileDownloaderCanvas.gameObject.SetActive(false);
            emailCanvas.gameObject.SetActive(false);
            UpperLeftMenu.gameObject.SetActive(false);
            OverallProgressCanvas.gameObject.SetActive(false);
            PatreonUpgradeButton.gameObject.SetActive(false);
            LaunchGameButton.gameObject.SetActive(false);
            newVersionButton.gameObject.SetActive(false);
            noVersion.gameObject.SetActive(false);
            if (noInternet) {
                networkErrorText.gameObject.SetActive(true);
            } else {
                networkErrorText.gameObject.SetActive(false);
            }
        } else if (UIMode == "no version available") {
            FileDownloaderCanvas.gameObject.SetActive(false);
            emailCanvas.gameObject.SetActive(false);
            checkFilesButton.interactable = false;
            UpperLeftMenu.gameObject.SetActive(true);
            OverallProgressCanvas.gameObject.SetActive(false);
            PatreonUpgradeButton.gameObject.SetActive(true);
            LaunchGameButton.gameObject.SetActive(false);
            newVersionButton.gameObject.SetActive(false);
            noVersion.gameObject.SetActive(true);
            if (noInternet) {
                networkErrorText.gameObject.SetActive(true);
            } else {
                networkErrorText.gameObject.SetActive(false);
            }
        } else if (UIMode == "login") {
            FileDownloaderCanvas.gameObject.SetActive(false);
            emailCanvas.gameObject.SetActive(true);
            UpperLeftMenu.gameObject.SetActive(false);
            OverallProgressCanvas.gameObject.SetActive(false);
            PatreonUpgradeButton.gameObject.SetActive(false);
            LaunchGameButton.gameObject.SetActive(false);
            newVersionButton.gameObject.SetActive(false);
            noVersion.gameObject.SetActive(false);
            // Refreshed each frame, so the paid sign-in button turns on as soon as an address is
            // typed.
            PatreonVersion.interactable = (emailAddress.text != "");
            if (noInternet) {
                networkErrorText.gameObject.SetActive(true);
            } else {
                networkErrorText.gameObject.SetActive(false);
            }
        } else if (UIMode == "read hash") {
            FileDownloaderCanvas.gameObject.SetActive(true);
            emailCanvas.gameObject.SetActive(false);
            UpperLeftMenu.gameObject.SetActive(false);
            OverallProgressCanvas.gameObject.SetActive(true);
            PatreonUpgradeButton.gameObject.SetActive(false);
            LaunchGameButton.gameObject.SetActive(false);
            newVersionButton.gameObject.SetActive(false);
            noVersion.gameObject.SetActive(false);
            if (noInternet) {
                networkErrorText.gameObject.SetActive(true);
            } else {
                networkErrorText.gameObject.SetActive(false);
            }
        } else if (UIMode == "check hash") {
            FileDownloaderCanvas.gameObject.SetActive(true);
            emailCanvas.gameObject.SetActive(false);
            UpperLeftMenu.gameObject.SetActive(false);
            OverallProgressCanvas.gameObject.SetActive(true);
            PatreonUpgradeButton.gameObject.SetActive(false);
            LaunchGameButton.gameObject.SetActive(false);
            newVersionButton.gameObject.SetActive(false);
            noVersion.gameObject.SetActive(false);
            if (noInternet) {
                networkErrorText.gameObject.SetActive(true);
            } else {
                networkErrorText.gameObject.SetActive(false);
            }
        } else if (UIMode == "ready") {
            FileDownloaderCanvas.gameObject.SetActive(false);
            emailCanvas.gameObject.SetActive(false);
            UpperLeftMenu.gameObject.SetActive(true);
            OverallProgressCanvas.gameObject.SetActive(true);
            noVersion.gameObject.SetActive(false);
            if (maxTierVersion != "" && versionNumber != "") {
                // The upgrade button appears only when some tier offers more than this account may
                // install.
                if (float.Parse(maxTierVersion, System.Globalization.CultureInfo.InvariantCulture) > float.Parse(maxAvailableVersion, System.Globalization.CultureInfo.InvariantCulture)) {
                    PatreonUpgradeButton.gameObject.SetActive(true);
                } else {
                    PatreonUpgradeButton.gameObject.SetActive(false);
                }

            } else {
                PatreonUpgradeButton.gameObject.SetActive(false);
            }
            LaunchGameButton.gameObject.SetActive(true);
            newVersionButton.gameObject.SetActive(false);

            // A newer allowed version less than 0.01 above the current one updates by itself,
            // while a larger step only shows the button. For example 1.05 to 1.055 updates at
            // once, and 1.0 to 1.1 shows newVersionButton.
            if (float.Parse(maxAvailableVersion, System.Globalization.CultureInfo.InvariantCulture) > float.Parse(versionNumber, System.Globalization.CultureInfo.InvariantCulture)) {
                if (float.Parse(maxAvailableVersion, System.Globalization.CultureInfo.InvariantCulture) < float.Parse(versionNumber, System.Globalization.CultureInfo.InvariantCulture) + 0.01) {
                    updateVersion();
                } else {
                    newVersionButton.gameObject.SetActive(true);
                }
            }
            if (noInternet) {
                networkErrorText.gameObject.SetActive(true);
            } else {
                networkErrorText.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each frame it rotates the background, runs the step named by installerMode, and redraws the
    /// progress bars. While the installer is disabled and online, it shows the startup message once
    /// instead.
    /// </summary>
    void Update() {
        if (installerEnabled || noInternet) {
            versionText.text = float.Parse(localVersion, System.Globalization.CultureInfo.InvariantCulture) >= 0 ? "v"+localVersion : "";

            // Cycles through three backgrounds every ten seconds of real time: 1 shows the second,
            // 2 the third, and 3 the first, then resets the counter to 1.
            if (changedImage < Time.realtimeSinceStartup - 10) {
                if (curImage == 1) {
                    bgPanel.GetComponent<Image>().sprite = secondImage;
                } else if (curImage == 2) {
                    bgPanel.GetComponent<Image>().sprite = thirdImage;
                } else {
                    bgPanel.GetComponent<Image>().sprite = firstImage;
                    curImage = 0;
                }
                curImage++;
                changedImage = Time.realtimeSinceStartup;
            }

            if (installerMode == "no internet") {
                setUI("blank");
                // Offline, a verified install can still be launched, using the version recorded in
                // ver.dat.
                if (File.Exists("hc.dat")) {
                    StreamReader hcfStreamReader = new StreamReader("hc.dat");
                    if (hcfStreamReader.ReadToEnd().Substring(0, 1) == "1") {
                        versionNumber = localVersion;
                        installerMode = "ready";
                    }
                    hcfStreamReader.Close();
                }
            } else if (installerMode == "login") {
                Debug.Log("LOGIN");
                setUI("login");
            } else if (installerMode == "get hash") {
                Debug.Log("GET HASH");
                setUI("blank");
                // The coroutine sets "getting hash" before it first yields, so this branch runs
                // once.
                StartCoroutine(checkPatreonEmail());
                Thread.Sleep(10);
            } else if (installerMode == "download hash" && baseURL != "") {
                Debug.Log("DOWNLOAD HASH");
                setUI("blank");
                StartCoroutine(downloadHash());
                Thread.Sleep(10);
            } else if (installerMode == "read hash" && baseURL != "") {
                Debug.Log("READ HASH");
                setUI("read hash");
                hashReaderThread = new Thread(new ThreadStart(hashReader));
                // The mode is changed before the thread starts so that the next frame does not
                // start another reader.
                installerMode = "reading hash";
                hashReaderThread.Start();
                Thread.Sleep(10);
            } else if (installerMode == "check hash" && baseURL != "") {
                Debug.Log("CHECK HASH");
                setUI("check hash");
                hashCheckerThread = new Thread(new ThreadStart(hashChecker));
                installerMode = "checking hash";
                hashCheckerThread.Start();
                Thread.Sleep(10);
            } else if (installerMode == "download files" && baseURL != "") {
                Debug.Log("DLOAD");
                setUI("check hash");
                StartCoroutine(downloadFiles());
                Thread.Sleep(10);
            } else if (installerMode == "ready") {
                setUI("ready");
            } else if (installerMode == "no version available") {
                setUI("no version available");
            }
            // The current file's share uses its listed size scaled by the request's progress.
            // Example: 100 of 300 bytes already fetched plus a 50-byte file at 40% gives
            // (100+20)/300, which is 40%.
            long totalFileSize = filesToDownload.Count < 1 ? 0 : filesFromHashfile[filesToDownload[0]].Item2;
            currentBytes = filewww != null ? (long)Math.Round(filewww.downloadProgress * totalFileSize) : 0;
            if (filewww != null) {
                fileProgressBarParent.SetActive(true);
                overallProgressBarParent.SetActive(true);
                long totalDownloadSize = totalBytesToGet;
                if (totalDownloadSize > 0) {
                    overallProgressText.text = Math.Round((((float)totalBytesGotten + (float)currentBytes) / totalDownloadSize) * 100).ToString() + "%";
                }

                // The file bars stay visible only while a request is unfinished and a file is set.
                if (filewww.downloadProgress < 1 && currentFile != "") {
                    filenameTextbox.text = currentFile.Substring(2);
                    fileProgressBar.GetComponent<GuiProgressBarUI>().Value = filewww != null ? filewww.downloadProgress : 0;
                    overallProgressBar.GetComponent<GuiProgressBarUI>().Value = totalBytesToGet > 0 ? ((float)totalBytesGotten + (float)currentBytes) / totalBytesToGet : 0;
                } else {
                    fileProgressBarParent.SetActive(false);
                    overallProgressBarParent.SetActive(false);
                }
            } else {
                fileProgressBarParent.SetActive(false);
                overallProgressBarParent.SetActive(false);
            }
            // Overall verification is files matched out of accepted hash lines; the percentage
            // text stops updating at 100.
            guiBar.GetComponent<GuiProgressBarUI>().Value = (float)success.Count / hashFileLines;
            if (Math.Floor((float)success.Count / hashFileLines * 100) < 100) {
                guiBarPerc.GetComponent<Text>().text = (Math.Floor((float)success.Count / hashFileLines * 100)).ToString() + "%";
            }
        } else {
            if (gotActiveMessage) {
                if (!shownGlobalMessage) {
                    shownGlobalMessage = true;
                    // Any button opens the upgrade page; the flag ensures the popup is shown only
                    // once.
                    ElnovexSingleton<PopupManager>.instance.ShowPopup(globalMessage, "Go to Patreon", (int responseIndex) => {
                        Application.OpenURL("https://www.patreon.com/lanvato");
                    });
                }
            }
        }
    }

    /// <summary>
    /// Starts Game.exe from the working directory and then closes the launcher.
    /// </summary>
    void launchGame() {
        System.Diagnostics.Process.Start(Environment.CurrentDirectory + "\\Game.exe");
        Application.Quit();
    }

    void quitGame() {
        Application.Quit();
    }

    /// <summary>
    /// Opens the upgrade page and tells the user to restart, because the account's allowed version
    /// is read only when a sign-in check runs.
    /// </summary>
    void sendToPatreon() {
        Application.OpenURL("https://www.patreon.com/lanvato");
        ElnovexSingleton<PopupManager>.instance.ShowPopup("After upgrading your tier, you will need to re-open the game.", "Okay", (int responseIndex) => {
        });
    }
}
