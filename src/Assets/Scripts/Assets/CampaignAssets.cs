using System.Collections;
using UnityEngine;

/// <summary>
/// The art a campaign other than "main" themes the game with (board, perch, progress bar), fetched through AssetBundles.
/// A campaign can be shown once that art is cached.
/// </summary>
public class CampaignAssets
{
	private static readonly string[] s_required = { "Board", "Perch", "ProgressBar" };
	private static CampaignAssets s_instance;

	public static CampaignAssets Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new CampaignAssets();
			}
			return s_instance;
		}
	}

	private static string AssetPath(string campaignId, string assetName)
	{
		return "External Resources/Campaigns/" + campaignId + "/" + assetName;
	}

	public bool HasMinimumRequired(string campaignId)
	{
		if (campaignId == "main")
		{
			return true;
		}
		foreach (string assetName in s_required)
		{
			if (!AssetBundles.Instance.IsCached(AssetPath(campaignId, assetName)))
			{
				return false;
			}
		}
		return true;
	}

	public AsyncRoutine<Texture2D> GetBoard(string campaignId)
	{
		return AssetBundles.Instance.GetAsset<Texture2D>(AssetPath(campaignId, "Board"));
	}

	public AsyncRoutine<Texture2D> GetPerch(string campaignId)
	{
		return AssetBundles.Instance.GetAsset<Texture2D>(AssetPath(campaignId, "Perch"));
	}

	public AsyncRoutine<Texture2D> GetProgressBar(string campaignId)
	{
		return AssetBundles.Instance.GetAsset<Texture2D>(AssetPath(campaignId, "ProgressBar"));
	}

	/// <summary>
	/// Fetches the campaign's art; yields true when all of it arrived, false otherwise.
	/// </summary>
	public IEnumerator DownloadCampaign(Campaign campaign)
	{
		foreach (string assetName in s_required)
		{
			AsyncRoutine<Texture2D> asset = AssetBundles.Instance.GetAsset<Texture2D>(AssetPath(campaign.Id, assetName));
			yield return AssetBundles.Instance.StartCoroutine(asset);
			if (asset.Value == null)
			{
				yield return false;
				yield break;
			}
		}
		yield return true;
	}
}
