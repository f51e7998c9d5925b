/*
 * Fills the objectives dialog with the level name (HumanId when Description is empty), a target
 * score and the caller's objective text.
 */
using UnityEngine;

public class LevelObjectivesDialog : BaseDialog<LevelObjectivesInputData, int>
{
    public SpriteText LevelName;
    public SpriteText Target;
    public PackedSprite ObjectiveStar;
    public SpriteText Objectives;

    public override void Configure(LevelObjectivesInputData data)
    {
        LevelName.Text = string.IsNullOrEmpty(data.Level.Description) ? data.Level.HumanId : data.Level.Description;

        // PLAYTHROUGH mode shows ScoreRanks[2]; every other mode shows ScoreRanks[0].
        int rank = DragonAcademyController.Mode == DragonAcademyController.ConfigMode.PLAYTHROUGH ? 2 : 0;
        Target.Text = data.Level.Objectives.ScoreRanks[rank].ToString();

        Objectives.Text = data.ObjectiveText;
    }
}

public class LevelObjectivesInputData
{
    public LevelConfig Level;
    public string ObjectiveText;

    public LevelObjectivesInputData(LevelConfig level, string objectiveText)
    {
        Level = level;
        ObjectiveText = objectiveText;
    }
}
