/// <summary>
/// Each tutorial's bit index in PreferencesData.ShownTutorials; every value stays under 64.
/// </summary>
public enum Tutorial
{
    Controls = 0,
    FreeGift = 1,
    SledShopSleds = 2,
    SledShopSledsTip = 3,
    SledShopUpgrades = 4,
    GoToNextLevel = 5,
    SignIn = 6,
    RedeemCode = 7,
}
