/*
 * Read-only description of one dragon, filled by DragonConfig through the eleven-argument
 * constructor; AbilityText may hold {count} and {runes} placeholders that
 * DragonConfig.FormatDragonAbility fills in.
 */
using UnityEngine;

using JsonFx.Json;

public class DragonMetadata
{
	public DragonMetadata() { }

    public DragonMetadata( string id, string name, string description, string specialty, GameFaction runeFaction, DragonAge age, DragonLockType lockType, string abilityText, string likesText, int unlockLevel, string unlockCampaign )
    {
        Id = id;
        // The name argument becomes DefaultName; in DragonConfig's calls description receives a
        // colour or other short label.
        DefaultName = name;
        Description = description;
        Specialty = specialty;
        RuneFaction = runeFaction;
        Age = age;
        LockType = lockType;
        AbilityText = abilityText;
        LikesText = likesText;
        UnlockLevel = unlockLevel;
        UnlockCampaign = unlockCampaign;
    }
	
	public string Id { get; private set; }
	
	public string DefaultName { get; private set; }
	
	public string Description { get; private set; }
	
	public string Specialty { get; private set; }
	
	public GameFaction RuneFaction { get; private set; }
	
	public string AbilityText { get; private set; }
	
	public string LikesText { get; private set; }

	public DragonAge Age { get; private set; }

	public DragonLockType LockType { get; private set; }
	
	/// <summary>
	/// GetAllQuestUnlockedDragons compares this with the reached level using less-or-equal, and
	/// only for dragons whose LockType is QUEST.
	/// </summary>
	public int UnlockLevel { get; private set; }
	
	public string UnlockCampaign { get; private set; }
	
}
