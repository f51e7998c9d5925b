/*
 * Request kinds; NONE is 0, so the default value means none.
 */
using UnityEngine;

public enum FacebookRequestType
{
	NONE = 0,
	LIVES_ASK,
	LIVES_REWARD,
	DIPLOMAS_ASK,
	DIPLOMAS_REWARD,
	INVITE,
	GIFTBOX,
}
