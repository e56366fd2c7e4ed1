/*
 * Opens the ranking panel for the selected level and colour, and labels itself with whichever of
 * two localized titles is shorter. The label is picked on Awake and again on the next enable after
 * a language change.
 */
using UnityEngine;

public class MapRankingButton : MonoBehaviour
{
    private const string rankingKey = "gameover.ranking.title";
    private const string resultsKey = "gameover.ranking.title.results";

    private LevelIdentifier levelIdentifier;
    private Color levelColor;
    /// <summary>
    /// Set when the language changes and cleared once OnEnable has refreshed the label.
    /// </summary>
    private bool dirty;

    public void LevelSelected(LevelIdentifier levelIdentifier, Color color)
    {
        this.levelIdentifier = levelIdentifier;
        this.levelColor = color;
    }

    private void Awake()
    {
        UpdateTextKey();
        State.Messenger.languageChanged += MarkDirty;
    }

    private void OnEnable()
    {
        if (dirty)
        {
            UpdateTextKey();
            dirty = false;
        }
    }

    private void MarkDirty()
    {
        dirty = true;
    }

    private void UpdateTextKey()
    {
        string ranking = Language.GetText(rankingKey, null);
        string results = Language.GetText(resultsKey, null);

        // For example, a 12-character ranking text and a 9-character results text pick the results
        // key, while equal lengths keep the ranking key.
        bool useShorterString = ranking.Length > results.Length;
        gameObject.GetComponentInChildren<TextHandler>().Key = useShorterString ? new TextKey(resultsKey) : new TextKey(rankingKey);
    }

    private void OnClick()
    {
        SingletonManager.StateManager.MenuManager.mapPanel.rankingPanel.Show(levelIdentifier, levelColor);
    }
}
