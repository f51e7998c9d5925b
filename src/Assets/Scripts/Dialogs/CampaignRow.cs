using UnityEngine;

/// <summary>
/// One campaign in the campaign book dialog: its name and description, and buttons whose Data is the campaign.
/// </summary>
public class CampaignRow : RowBase<Campaign>
{
	public SpriteText Title;
	public SpriteText Description;
	public UIButton RowButton;
	public UIButton PlayButton;
	public GameObject UnlockIcon;

	public override void Load(Campaign campaign)
	{
		Data = campaign;
		Title.Text = campaign.HumanId;
		Description.Text = campaign.Description;
		RowButton.Data = campaign;
		PlayButton.Data = campaign;
		UnlockIcon.SetActive(false);
	}
}
