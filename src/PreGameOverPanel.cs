using UnityEngine;

// The screen after a crash in a stunt or race level, before the results: names the level and offers the video of the run.
public class PreGameOverPanel : MonoBehaviour
{
	public UILabel levelNameLabel;

	void OnEnable()
	{
		if (SingletonManager.Initialized)
			levelNameLabel.GetComponent<TextHandler>().Key = LevelName();
	}

	public void WarmupLabels()
	{
		MiscUtils.WarmupLabel(levelNameLabel, Language.GetText(LevelName()));
	}

	public void ShowShareDialog()
	{
		EveryplayWrapper.ShowShareDialog();
	}

	private static TextKey LevelName()
	{
		LevelIdentifier level = SingletonManager.StateManager.SessionParameters.levelIdentifier;
		bool race = level.levelType == LevelType.Racing;
		return new TextKey(race ? "gameover.ranking.racetitle" : "gameover.ranking.stunttitle", ConfigurationManager.MapData.GetChallengeLevelIndex(level, race, !race));
	}
}
