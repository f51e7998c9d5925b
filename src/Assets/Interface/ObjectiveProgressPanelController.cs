/*
 * Shows a small objective icon with its progress string. Assigning Objective fills the panel, and
 * each UpdateProgress call refreshes the text; once the objective is complete, the text is
 * replaced by a check mark.
 */
using UnityEngine;

public class ObjectiveProgressPanelController : MonoBehaviour
{
    public ObjectiveSpriteController ObjectiveSprite;
    public SpriteText ObjectiveText;
    public GameObject CheckMark;
    
    private BaseObjective _objective;

    public BaseObjective Objective { set { Configure(value); } }

    public void Awake()
    {
        CheckMark.SetActive(false);
    }

    private void Configure(BaseObjective objective)
    {
        _objective = objective;

        ObjectiveSprite.Objective = objective;
        ObjectiveSprite.Scale(0.5f);
        ObjectiveText.Text = objective.ProgressString;
    }

    public void UpdateProgress()
    {
        // If no objective has been assigned yet, the call does nothing.
        if (_objective != null)
        {
            ObjectiveText.Text = _objective.ProgressString;
            // Nothing here hides the check mark again, so completion is one-way for this panel.
            if (_objective.IsComplete)
            {
                CheckMark.SetActive(true);
                ObjectiveText.gameObject.SetActive(false);
            }
        }
    }
}
