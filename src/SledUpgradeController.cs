using UnityEngine;
using System;
using UnityEngine.UI;

/// <summary>
/// Overlay for buying the next level of speed, spin, traction or gas for the sled currently in the
/// scroller.
/// </summary>
public class SledUpgradeController : SceneOverlay
{
    public SledUpgradeUI Speed;
    public SledUpgradeUI Spin;
    public SledUpgradeUI Traction;
    public SledUpgradeUI Gas;

    public Sprite SocketImage;
    public Sprite FilledImage;
    public Button CloseButton;

    private SledScrollController SledScroller;
    private Catalog catalog;

    void Start()
    {
        catalog = Catalog.Instance;
        // Assumes the owning controller is a SledMenuController; the cast throws otherwise.
        SledScroller = ((SledMenuController)Controller).SledScrollController;
        UpdateDisplay();

        // During the upgrade tutorial the close button stays off until a purchase completes.
        if (SaveGame.Tutorials.ActiveTutorial == Tutorial.SledShopUpgrades)
        {
            CloseButton.interactable = false;
        }
    }

    public void UpdateDisplay()
    {
        Sled currentSled = SledScroller.CurrentSled;

        UpdateUpgradeUI(Speed, currentSled.SpeedUpgradeID);
        UpdateUpgradeUI(Spin, currentSled.SpinUpgradeID);
        UpdateUpgradeUI(Traction, currentSled.TractionUpgradeID);
        UpdateUpgradeUI(Gas, currentSled.GasUpgradeID);

        var saveGame = Controller.SaveGame;
        var selectedSled = SledScroller.CurrentSled;
        // The inventory count for an upgrade ID is its owned level.
        var speedUpgradeLevel = saveGame.Inventory[selectedSled.SpeedUpgradeID];
        var spinUpgradeLevel = saveGame.Inventory[selectedSled.SpinUpgradeID];
        var tractionUpgradeLevel = saveGame.Inventory[selectedSled.TractionUpgradeID];
        var gasUpgradeLevel = saveGame.Inventory[selectedSled.GasUpgradeID];

        float walkForceMultiplier;
        float runForceMultiplier;
        float tillAngle;
        float tillForceMultiplier;
        float spinForceMultiplier;
        float angularDrag;
        float linearDrag;

        selectedSled.GetStats(speedUpgradeLevel, spinUpgradeLevel, tractionUpgradeLevel, gasUpgradeLevel,
            out walkForceMultiplier, out runForceMultiplier, out tillAngle, out tillForceMultiplier, out spinForceMultiplier, out angularDrag, out linearDrag);

        float maxWalkForceMultiplier;
        float maxRunForceMultiplier;
        float maxSpinForceMultiplier;
        float maxTillForceMultiplier;
        float maxAngularDrag;
        float maxLinearDrag;
        float maxTillAngle;

        Catalog.Instance.GetAllMaxSledStats(
            out maxWalkForceMultiplier, out maxRunForceMultiplier, out maxTillAngle,
            out maxTillForceMultiplier, out maxSpinForceMultiplier, out maxAngularDrag, out maxLinearDrag);

        float nextWalkForceMultiplier;
        float nextRunForceMultiplier;
        float nextTillAngle;
        float nextTillForceMultiplier;
        float nextSpinForceMultiplier;
        float nextAngularDrag;
        float nextLinearDrag;

        // Next levels are capped at the number of upgrades. A maxed stat previews its own level,
        // so both of its gauges match.
        selectedSled.GetStats(
            Mathf.Min(speedUpgradeLevel + 1, selectedSled.SpeedUpgrades.Count),
            Mathf.Min(spinUpgradeLevel + 1, selectedSled.SpinUpgrades.Count),
            Mathf.Min(tractionUpgradeLevel + 1, selectedSled.TractionUpgrades.Count),
            Mathf.Min(gasUpgradeLevel + 1, selectedSled.GasUpgrades.Count),
            out nextWalkForceMultiplier, out nextRunForceMultiplier,
            out nextTillAngle, out nextTillForceMultiplier, out nextSpinForceMultiplier, out nextAngularDrag, out nextLinearDrag);

        // Each gauge is the sled's stats over the best values in the whole catalog. For example,
        // walk 1.2 and run 1.8 against maxima 2 and 3 give (1.2 + 1.8) / (2 + 3) = 0.6.
        Speed.CurrentGauge.value = (walkForceMultiplier + runForceMultiplier) / (maxWalkForceMultiplier + maxRunForceMultiplier);
        Speed.NextUpgradeGauge.value = (nextWalkForceMultiplier + nextRunForceMultiplier) / (maxWalkForceMultiplier + maxRunForceMultiplier);

        Spin.CurrentGauge.value = (tillAngle + tillForceMultiplier) / (maxTillAngle + maxTillForceMultiplier);
        Spin.NextUpgradeGauge.value = (nextTillAngle + nextTillForceMultiplier) / (maxTillAngle + maxTillForceMultiplier);

        // Traction is gauged by angular drag alone, and gas by linear drag alone.
        Traction.CurrentGauge.value = angularDrag / maxAngularDrag;
        Traction.NextUpgradeGauge.value = nextAngularDrag / maxAngularDrag;

        Gas.CurrentGauge.value = linearDrag / maxLinearDrag;
        Gas.NextUpgradeGauge.value = nextLinearDrag / maxLinearDrag;
    }

    private void UpdateUpgradeUI(SledUpgradeUI UpgradeUI, string upgradeID)
    {
        var saveGame = Controller.SaveGame;
        var currentLevel = saveGame.Inventory[upgradeID];

        // One star is filled per owned level, so level 2 fills the first two.
        UpgradeUI.Level1Star.sprite = currentLevel > 0 ? FilledImage : SocketImage;
        UpgradeUI.Level2Star.sprite = currentLevel > 1 ? FilledImage : SocketImage;
        UpgradeUI.Level3Star.sprite = currentLevel > 2 ? FilledImage : SocketImage;

        // Three levels is the top. At that point the button is disabled and the price shows MAX.
        var isMaxUpgrade = currentLevel >= 3;

        UpgradeUI.UpgradeButton.interactable = !isMaxUpgrade;

        if (isMaxUpgrade)
        {
            UpgradeUI.Cost.text = "MAX";
        }
        else
        {
            UpgradeUI.Cost.text = string.Format("{0}", catalog.Store.Get(upgradeID).Price);
        }
    }

    public void UpgradeSpeed()
    {
        Upgrade(SledScroller.CurrentSled.SpeedUpgradeID);
    }

    public void UpgradeSpin()
    {
        Upgrade(SledScroller.CurrentSled.SpinUpgradeID);
    }

    public void UpgradeTraction()
    {
        Upgrade(SledScroller.CurrentSled.TractionUpgradeID);
    }

    public void UpgradeGas()
    {
        Upgrade(SledScroller.CurrentSled.GasUpgradeID);
    }

    private void Upgrade(string upgradeID)
    {
        var saveGame = Controller.SaveGame;
        // The tutorial step is recorded when a purchase is attempted, before its result is known.
        saveGame.Tutorials.Step(TutorialStep.SledShopUpgradePurchased);
        var sledUpgrade = catalog.Store.Get(upgradeID);

        // The refresh and the close-button unlock run from the purchase result handler.
        sledUpgrade.Purchase(saveGame, "sledUpgrade").HandlePurchaseResult(saveGame, delegate
        {
            UpdateDisplay();
            SledScroller.UpdateEquippedUpgradeValues();
            CloseButton.interactable = true;
        });
    }

    public override void Close()
    {
        // Closing is refused while the tutorial's last step is still the upgrades being displayed,
        // which means no purchase step has followed yet.
        if (this.SaveGame.Tutorials.LastStep == TutorialStep.SledShopUpgradesDisplayed)
        {
            return;
        }

        base.Close();
    }
}
[Serializable]
public class SledUpgradeUI
{
    public Image Level1Star;
    public Image Level2Star;
    public Image Level3Star;
    public Text Cost;
    public Button UpgradeButton;

    public Slider CurrentGauge;
    public Slider NextUpgradeGauge;
}
