/*
 * Fills a dialog panel from one objective. The objective goes to the shared sprite controller for
 * the icon, its description and progress go into text fields, and the whole subtree is moved to
 * the Dialogs layer.
 */
using UnityEngine;

public class ObjectivePanelController : MonoBehaviour
{
    public ObjectiveSpriteController ObjectiveSprite;

    public PackedSprite Background;
    public SpriteText ObjectiveText;
    public SpriteText ProgressText;

    public void Configure(BaseObjective objective, float imageScale = 1.5f, bool showImageBackground = true, bool showProgressText = false)
    {
        Background.gameObject.SetActive(showImageBackground);
        ProgressText.gameObject.SetActive(showProgressText);

        ObjectiveSprite.Objective = objective;
        ObjectiveSprite.Scale(imageScale);
        ObjectiveText.Text = objective.Description;

        // A markup prefix colors the progress text black once the objective is complete and red
        // while it is not.
        ProgressText.Text = (objective.IsComplete ? "[#000000]" : "[#FF0000]") + objective.ProgressString;

        SceneUtils.SetLayerRecursively(transform, LayerMask.NameToLayer("Dialogs"));
    }
}
