/*
 * Runs a scrolling level picker. For the centred level it shows exactly one of download progress,
 * a message, a download button, a use button or a buy button. The list holds catalog levels the
 * player owns, plus levels whose store item exists and is not hidden. At most one started download
 * is tracked through InProgressDownload, and when it ends with either success or failure the
 * current level is redrawn. A level's background prefab loads only once the level is downloaded,
 * and a solid overlay covers the screen until then.
 */
#region

using System;
using System.Linq;
using Rebar.Saving;
using Rebar.Saving.Preferences;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

#endregion

public class LevelSelectController : GameMenuScrollController
{
    public Text LevelName;

    public GameObject UseButton;
    public GameObject BuyButton;
    public GameObject DownloadButton;

    public Text BuyButtonAmount;
    public Text Message;
    public GameObject ExploreLabel;

    public GameObject OverlayForNoLevel;

    public const string DefaultLockedMessage = "LOCKED";
    public const string CurrentLevelMessage = "YOU ARE HERE";
    public const string DownloadErrorMessage = "ERROR DOWNLOADING. CHECK INTERNET CONNECTION";
    public const string WaitForOtherDownloadMessage = "WAITING FOR OTHER DOWNLOAD TO FINISH";

    public GameObject DownloadDisplay;
    public Image DownloadProgressBar;
    public Text CurrentDownloadProgress, DownloadSize;

    public GameObject PurchaseEffect;

    private Level currentLevel;

    /// <summary>
    /// The name of the background prefab that was loaded lets levels sharing one background skip
    /// reloading it while scrolling.
    /// </summary>
    private GameObject loadedBackground;
    private string loadedBackgroundPrefab;

    /// <summary>
    /// currentDownload belongs to the level on screen and feeds the progress bar.
    /// inProgressDownload is the single started download that blocks other downloads.
    /// </summary>
    private LevelDownloadDelegate currentDownload, inProgressDownload;

    protected override Type DatabaseType
    {
        get { return typeof(Level); }
    }

    /// <summary>
    /// The setter removes the handlers from the old delegate before it adds them to the new one.
    /// This way a handler is never attached twice or left on a finished download. Success and
    /// failure both go to HandleLevelDownloaded.
    /// </summary>
    private LevelDownloadDelegate InProgressDownload
    {
        get { return inProgressDownload; }
        set
        {
            if (inProgressDownload != null)
            {
                inProgressDownload.OnContentRetrieved -= HandleLevelDownloaded;
                inProgressDownload.OnContentNotRetrieved -= HandleLevelDownloaded;
            }

            inProgressDownload = value;

            if (inProgressDownload != null)
            {
                inProgressDownload.OnContentRetrieved += HandleLevelDownloaded;
                inProgressDownload.OnContentNotRetrieved += HandleLevelDownloaded;
            }
        }
    }

    protected override string InitialItemID
    {
        get { return ScreenRoot.SaveGame.Prefs.Data.CurrentLevel; }
    }

    protected override Rebar.Config.Item[] CreateDatabase()
    {
        var saveGame = ScreenRoot.SaveGame;
        var inventory = saveGame.Inventory;

        // Owned levels are always listed. An unowned level needs a store item, looked up even when
        // unavailable, that is not hidden.
        return Catalog.Instance.Inventory.GetItems<Level>()
            .Where(level =>
            {
                if (inventory[level.ID] > 0)
                    return true;

                var storeItem = level.GetStoreItemIncludingUnavailable(saveGame);
                if ((storeItem == null) || storeItem.GetHidden(saveGame))
                {
                    return false;
                }

                return true;
            }).
            ToArray();
    }

    /// <summary>
    /// Returns the first "levels" store item that needs a notification, or null when there is none.
    /// </summary>
    private Rebar.Config.StoreItem StoreItemNeedingNotification
    {
        get
        {
            var saveGame = ScreenRoot.SaveGame;
            var itemNotifications = saveGame.Prefs.ItemNotifications;
            var itemsNeedingNotification = itemNotifications.GetStoreItemsNeedingNotification("levels", true);
            return itemsNeedingNotification.FirstOrDefault();
        }
    }

    protected override void Start()
    {
        base.Start();

        foreach (var level in Catalog.Instance.Inventory.GetItems<Level>())
            ObleViaLevelDownloadManager.Instance.EnsureLevelReady(level, LevelDownloadAllowance.Never);

        // Preloads the "new_level" interstitial that GotoLevel shows.
        Rebar.Sauron.AdManager.Instance.EnsureInterstitialLoading("new_level");

        {
            var itemNeedingNotification = StoreItemNeedingNotification;
            if (itemNeedingNotification != null)
            {
                // Each level is mapped to its store item so that the index matches the database
                // order used for scrolling.
                var storeItems = database.Cast<Level>().Select(i => i.GetStoreItem(null)).ToArray();
                var indexToScrollTo = Array.IndexOf(storeItems, itemNeedingNotification);
                if (indexToScrollTo >= 0)
                {
                    ScrollToItem(indexToScrollTo);
                }
                else
                {
                    Debug.LogWarning("Couldn't find item: " + itemNeedingNotification.ID);
                }
            }

            {
                // All pending level notifications are cleared after the scroll, not only the first
                // one, so this jump happens once.
                var itemNotifications = ScreenRoot.SaveGame.Prefs.ItemNotifications;
                {
                    var itemsNeedingNotification = itemNotifications.GetStoreItemsNeedingNotification("levels", true);
                    itemNotifications.ClearNotificationsForStoreItems(itemsNeedingNotification);
                }
            }
        }
    }

    protected override void SetupCurrentItem(Rebar.Config.Item scrollable)
    {
        currentLevel = (Level)scrollable;
        LevelName.text = currentLevel.Name;

        ExploreLabel.SetActive(currentLevel.IsExploreLevel);

        var saveGame = ScreenRoot.SaveGame;
        var hasLevel = saveGame.Inventory.OwnAny(scrollable.ID);
        var isCurrentLevel = saveGame.PreferencesData.CurrentLevel.Equals(currentLevel.ID);
        var sellables = currentLevel.GetStoreItemIncludingUnavailable(saveGame);
        var unlocked = (sellables != null) && sellables.GetUnlocked(saveGame);
        var isDownloaded = ObleViaLevelDownloadManager.Instance.IsLevelReady(currentLevel);

        // Everything is hidden first, and the branches below turn on only what applies.
        DownloadDisplay.gameObject.SetActive(false);
        UseButton.SetActive(false);
        BuyButton.SetActive(false);
        DownloadButton.SetActive(false);
        Message.gameObject.SetActive(false);

        // The progress handler is removed from the previous level's download so that a level
        // scrolled away from no longer moves the bar.
        if (currentDownload != null)
        {
            currentDownload.OnProgress -= HandleDownloadProgress;
            currentDownload = null;
        }

        if (!isDownloaded)
        {
            currentDownload = ObleViaLevelDownloadManager.Instance.EnsureLevelReady(currentLevel, LevelDownloadAllowance.Never);
            var status = currentDownload.Status;
            switch (status)
            {
                case LevelDownloadStatus.NotStarted:
                case LevelDownloadStatus.Downloading:
                    currentDownload.OnProgress += HandleDownloadProgress;

                    // The first active download seen becomes the tracked one; a later one does not
                    // replace it.
                    if (InProgressDownload == null)
                        InProgressDownload = currentDownload;

                    DownloadDisplay.gameObject.SetActive(true);
                    DownloadSize.text = String.Empty;

                    // Null arguments skip the sender check, so the current progress is drawn at
                    // once.
                    HandleDownloadProgress(null, null);
                    break;
                case LevelDownloadStatus.Failed:
                    Message.gameObject.SetActive(true);
                    Message.text = DownloadErrorMessage;
                    break;
                case LevelDownloadStatus.Canceled:
                case LevelDownloadStatus.NotDownloading:
                    // The download button appears only when no other download is tracked;
                    // otherwise the wait message shows.
                    if (InProgressDownload == null)
                    {
                        DownloadButton.SetActive(true);
                    }
                    else
                    {
                        Message.gameObject.SetActive(true);
                        Message.text = WaitForOtherDownloadMessage;
                    }
                    break;
            }
        }
        else if (isCurrentLevel)
        {
            Message.gameObject.SetActive(true);
            Message.text = CurrentLevelMessage;
        }
        else if (hasLevel)
        {
            UseButton.SetActive(true);
        }
        else
        {
            // The level is downloaded but not owned: it can be bought if its store item is
            // unlocked, and otherwise it shows its unlock text or LOCKED.
            if (unlocked)
            {
                BuyButton.SetActive(true);
                BuyButtonAmount.text = sellables.Price.ToStringInvariant();
            }
            else
            {
                Message.gameObject.SetActive(true);

                if (!string.IsNullOrEmpty(currentLevel.UnlockDescription))
                {
                    Message.text = currentLevel.UnlockDescription;
                }
                else
                {
                    Message.text = DefaultLockedMessage;
                }
            }
        }

        // currentDownload is set only for a level that is not downloaded. In that case the overlay
        // shows, the old background is destroyed and the name is cleared, so the background loads
        // after the download.
        if (currentLevel.BackgroundPrefab != loadedBackgroundPrefab)
        {
            if (currentDownload == null)
            {
                loadedBackgroundPrefab = currentLevel.BackgroundPrefab;
                PrefabLoader.Load(loadedBackgroundPrefab, LoadBackground);
            }
            else
            {
                SetShowingOverlayForNoLevel(true);

                loadedBackgroundPrefab = null;
                Object.Destroy(loadedBackground);
            }
        }

        base.SetupCurrentItem(scrollable);
    }

    private void HandleDownloadProgress(object sender, GetContentSimpleDelegate.RetrievalEventArgs e)
    {
        // Unity reports a destroyed component as false, and download callbacks can arrive after
        // this object is gone.
        if (!this)
            return;

        if (e != null)
        {
            // Progress events from downloads other than the one on screen are ignored.
            if (currentDownload != e.Downloader)
                return;
        }

        DownloadProgressBar.fillAmount = currentDownload.PercentComplete;
        // The bytes done are the total times the fraction; for example, 8,000,000 × 0.25 gives
        // 2,000,000 bytes to format.
        CurrentDownloadProgress.text = DataSizeUtil.FormatDataSize((int)(currentDownload.TotalSizeInBytes*currentDownload.PercentComplete), "{0:N1} {1}", "{0:N0} {1}");
        
        // The total size is written once, after it is known to be above zero. SetupCurrentItem
        // resets it to empty for each download shown.
        if ((DownloadSize.text == String.Empty) && (currentDownload.TotalSizeInBytes > 0))
        {
            DownloadSize.text = DataSizeUtil.FormatDataSize(currentDownload.TotalSizeInBytes, "{0:N1} {1}", "{0:N0} {1}");
        }
    }

    private void HandleLevelDownloaded(object sender, GetContentSimpleDelegate.RetrievalEventArgs e)
    {
        if (!this)
            return;
        
        if (!String.IsNullOrEmpty(e.Downloader.Error))
        {
            Debug.LogWarning("Error while downloading " + currentLevel.AssetBundleName + ". " + e.Downloader.Error);
        }

        // Clearing the tracked download frees the slot for other levels. The redraw then picks up
        // the new status and may load the background.
        InProgressDownload = null;
        SetupCurrentItem(currentLevel);
    }

    private void LoadBackground(GameObject background)
    {
        if (!this)
            return;

        Object.Destroy(loadedBackground);
        SetShowingOverlayForNoLevel(false);

        loadedBackground = Instantiate(background);

        foreach (var loader in loadedBackground.GetComponentsInChildren<Parallax>())
        {
            // Each Parallax gets a motor speed of five times its amount; for example, an amount of
            // 0.2 gives a speed of 1.
            loader.MotorSpeed = loader.ParallaxAmount*5;
        }
    }

    private void SetShowingOverlayForNoLevel(bool show)
    {
        OverlayForNoLevel.SetActive(show);
        // The camera of the parent canvas clears to a solid colour only while the overlay shows.
        GetComponentInParent<Canvas>().worldCamera.clearFlags = show ? CameraClearFlags.SolidColor : CameraClearFlags.Nothing;
    }

    private void OnDestroy()
    {
        Object.Destroy(loadedBackground);
        // Leaving the screen cancels the tracked download and detaches its handlers.
        if (InProgressDownload != null)
        {
            InProgressDownload.Cancel();
            InProgressDownload = null;
        }
    }

    public void LoadLevel(string levelData)
    {
        var controller = FindObjectOfType<GameSceneController>();
        controller.GotoLevel(levelData, false);
    }

    public void GotoLevel()
    {
        LoadLevel(currentLevel.ID);
        Rebar.Sauron.AdManager.Instance.ShowInterstitial("new_level", null, false, false);
    }

    public void BuyLevel()
    {
        var saveGame = ScreenRoot.SaveGame;
        var c = currentLevel.GetStoreItem(saveGame);
        // The store item is checked for a missing or locked state before the purchase.
        if ((c == null) || (currentLevel.GetStoreItem(saveGame).GetUnlocked(saveGame) == false))
        {
            MessageQueue.GameMessages.QueueAlert("You weren't supposed to be able to press this button; it doesn't work.");
        }
        else
        {
            var handler = c.Purchase(saveGame, "LevelSelect");
            handler.HandlePurchaseResult(saveGame, () =>
            {
                //purchase is successful! so reset all our icons
                int index = 0;
                // Every display item is rebuilt, since a purchase can change other levels' states.
                // This assumes displayItems follows database order.
                foreach (Level l in database)
                {
                    SetupNewItem(displayItems[index], l);
                    index++;
                }
                SetupCurrentItem(currentLevel);
                
                // Turning the effect off and then on restarts it on each purchase.
                PurchaseEffect.SetActive(false);
                PurchaseEffect.SetActive(true);
            });
        }
    }

    public void DownloadLevel()
    {
        // Only one download runs at a time.
        if (InProgressDownload != null)
            return;

        // A download that fails at once shows the error in place of the button. Otherwise the
        // redraw picks up the download's status.
        var download = ObleViaLevelDownloadManager.Instance.EnsureLevelReady(currentLevel, LevelDownloadAllowance.Always);
        if ((download != null) && (download.Status == LevelDownloadStatus.Failed))
        {
            DownloadButton.SetActive(false);
            
            Message.gameObject.SetActive(true);
            Message.text = DownloadErrorMessage;
            
            Debug.LogError(download.Error);
        }
        else
        {
            SetupCurrentItem(currentLevel);
        }
    }
}
