/*
 * Upgrade overlay for the sled the scroller currently shows, covering speed, spin, traction and
 * gas. UpdateDisplay sets each category's stars, price, button and two gauges. The gauges show
 * current stats and stats one level higher, each scaled by the best values in the catalog. The
 * upgrade buttons go through Upgrade, which tries the purchase and then refreshes this overlay and
 * the scroller. While the upgrade tutorial runs, the close button starts disabled and Close
 * ignores requests at the displayed step.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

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
        // The cast assumes the overlay's Controller is a SledMenuController; any other type
        // throws.
        SledScroller = ((SledMenuController)Controller).SledScrollController;
        UpdateDisplay();

        // During this tutorial the overlay cannot be closed until the purchase callback re-enables
        // the button.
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
        var speedUpgradeLevel = saveGame.Inventory[selectedSled.SpeedUpgradeID];
        var spinUpgradeLevel = saveGame.Inventory[selectedSled.SpinUpgradeID];
        var tractionUpgradeLevel = saveGame.Inventory[selectedSled.TractionUpgradeID];
        var gasUpgradeLevel = saveGame.Inventory[selectedSled.GasUpgradeID];

        float acceleration;
        float maxSpeed;
        float torque;
        float maxSpin;
        float treadSize;
        float angleFactor;
        float fuelCapacity;

        selectedSled.GetStats(speedUpgradeLevel, spinUpgradeLevel, tractionUpgradeLevel, gasUpgradeLevel,
            out acceleration, out maxSpeed, out torque, out maxSpin, out treadSize, out angleFactor, out fuelCapacity);

        float bestAcceleration;
        float bestMaxSpeed;
        float bestTreadSize;
        float bestMaxSpin;
        float bestAngleFactor;
        float bestFuelCapacity;
        float bestTorque;

        Catalog.Instance.GetAllMaxSledStats(
            out bestAcceleration, out bestMaxSpeed, out bestTorque,
            out bestMaxSpin, out bestTreadSize, out bestAngleFactor, out bestFuelCapacity);

        float nextAcceleration;
        float nextMaxSpeed;
        float nextTorque;
        float nextMaxSpin;
        float nextTreadSize;
        float nextAngleFactor;
        float nextFuelCapacity;

        // Each level is raised by one but capped at its upgrade count. For example, level 3 with 3
        // upgrades gives Mathf.Min(4, 3) = 3, so the next gauge equals the current one.
        selectedSled.GetStats(
            Mathf.Min(speedUpgradeLevel + 1, selectedSled.SpeedUpgrades.Count),
            Mathf.Min(spinUpgradeLevel + 1, selectedSled.SpinUpgrades.Count),
            Mathf.Min(tractionUpgradeLevel + 1, selectedSled.TractionUpgrades.Count),
            Mathf.Min(gasUpgradeLevel + 1, selectedSled.GasUpgrades.Count),
            out nextAcceleration, out nextMaxSpeed,
            out nextTorque, out nextMaxSpin, out nextTreadSize, out nextAngleFactor, out nextFuelCapacity);

        // Each gauge is the sled's stats over the best values in the whole catalog. For example,
        // acceleration 1.2 and top speed 1.8 against maxima 2 and 3 give (1.2 + 1.8) / (2 + 3) = 0.6.
        Speed.CurrentGauge.value = (acceleration + maxSpeed) / (bestAcceleration + bestMaxSpeed);
        Speed.NextUpgradeGauge.value = (nextAcceleration + nextMaxSpeed) / (bestAcceleration + bestMaxSpeed);

        // Spin adds torque and maximum spin, matching the way speed adds acceleration and top
        // speed.
        Spin.CurrentGauge.value = (torque + maxSpin) / (bestTorque + bestMaxSpin);
        Spin.NextUpgradeGauge.value = (nextTorque + nextMaxSpin) / (bestTorque + bestMaxSpin);

        // Traction is gauged by the angle factor alone, and gas by the fuel capacity alone.
        Traction.CurrentGauge.value = angleFactor / bestAngleFactor;
        Traction.NextUpgradeGauge.value = nextAngleFactor / bestAngleFactor;

        // For example, fuel capacity 40 against a catalog best of 80 gives a gauge value of 0.5.
        Gas.CurrentGauge.value = fuelCapacity / bestFuelCapacity;
        Gas.NextUpgradeGauge.value = nextFuelCapacity / bestFuelCapacity;
    }

    private void UpdateUpgradeUI(SledUpgradeUI UpgradeUI, string upgradeID)
    {
        var saveGame = Controller.SaveGame;
        var currentLevel = saveGame.Inventory[upgradeID];

        // Stars fill up to the owned level: level 2 fills the first two stars and leaves the third
        // as a socket.
        UpgradeUI.Level1Star.sprite = currentLevel > 0 ? FilledImage : SocketImage;
        UpgradeUI.Level2Star.sprite = currentLevel > 1 ? FilledImage : SocketImage;
        UpgradeUI.Level3Star.sprite = currentLevel > 2 ? FilledImage : SocketImage;

        // Level 3 counts as the maximum here whatever the sled's upgrade lists hold. At that level
        // the button is disabled and "MAX" replaces the price.
        var isMaxUpgrade = currentLevel >= 3;

        UpgradeUI.UpgradeButton.interactable = !isMaxUpgrade;

        if (isMaxUpgrade)
        {
            UpgradeUI.Cost.text = "MAX";
        }
        else
        {
            // The price comes from the store entry that shares the upgrade's inventory ID.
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
        // The tutorial step is recorded before the purchase is attempted, whatever its outcome.
        saveGame.Tutorials.Step(TutorialStep.SledShopUpgradePurchased);
        var sledUpgrade = catalog.Store.Get(upgradeID);

        // The refresh runs inside the delegate given to HandlePurchaseResult. That delegate also
        // re-enables the close button that Start may have disabled.
        sledUpgrade.Purchase(saveGame, "sledUpgrade").HandlePurchaseResult(saveGame, delegate
        {
            UpdateDisplay();
            SledScroller.UpdateEquippedUpgradeValues();
            CloseButton.interactable = true;
        });
    }

    public override void Close()
    {
        // Close does nothing while the tutorial still waits at the step where the upgrades were
        // displayed.
        if (this.SaveGame.Tutorials.LastStep == TutorialStep.SledShopUpgradesDisplayed)
        {
            return;
        }

        base.Close();
    }
}
/// <summary>
/// Groups one category's widgets: three level stars, the price text, the buy button, and the
/// current and next-level gauges. It is serializable so that each instance can be assigned in the
/// Unity inspector.
/// </summary>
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
