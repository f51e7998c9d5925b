/// <summary>
/// The conditions under which any particular quest gate can appear.
/// </summary>
public enum QuestGateState { LOCKED, FREE, DIPLOMAS, PAID, STARS, FB_CONNECT, MIGRATION, DATA_CONFLICT, ADMIN, LAST_QUEST}
