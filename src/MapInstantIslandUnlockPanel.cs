/*
 * Fills and toggles the map panel that offers an instant unlock of a world. Show runs Prepare and
 * then activates the object; Prepare sets the level name, background sprite, XP hint and the buy
 * button's price for the level's world. The panel remembers the world it last prepared, and Hide
 * deactivates it.
 */
using UnityEngine;

public class MapInstantIslandUnlockPanel : MonoBehaviour
{
    public UISprite levelBackground;
    public TextHandler levelNameLabel;
    public TextHandler reachXpInfoLabel;
    public BuyInstantIslandUnlockButton buyButton;

    private Generation.World currentWorld;

    public void Show(LevelIdentifier levelIdentifier, string backgroundName, TextKey xplimitKey)
    {
        Prepare(levelIdentifier, backgroundName, xplimitKey);
        gameObject.SetActive(true);
    }

    public void Prepare(LevelIdentifier levelIdentifier, string backgroundName, TextKey xplimitKey)
    {
        // Only the world is compared, so any level in an already prepared world reuses the earlier
        // labels and button setup.
        if (currentWorld == levelIdentifier.world)
        {
            return;
        }
        currentWorld = levelIdentifier.world;
        levelNameLabel.Key = Language.GetLevelName(levelIdentifier);
        levelBackground.spriteName = backgroundName;
        reachXpInfoLabel.Key = xplimitKey;

        buyButton.Configure(levelIdentifier, ConfigurationManager.EconomyParameters.GetWorldInstantUnlockKeyPrice(levelIdentifier.world));
    }

    public void Hide()
    {
        if (gameObject.activeSelf == false)
        {
            return;
        }
        gameObject.SetActive(false);
        // Resetting the remembered world lets a later Prepare for any other world refill the
        // panel.
        currentWorld = Generation.World.Tropic;
    }
}
