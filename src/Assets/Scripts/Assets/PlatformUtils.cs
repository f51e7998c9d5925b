/*
 * Treats the device as high-resolution when both screen sides are at least 1080 pixels, so
 * 1920x1080 qualifies and 1280x800 does not, or when the model string passes the vendor check
 * without matching either excluded model name.
 */
using UnityEngine;

public class PlatformUtils
{
	public static bool OnHiResDevice()
	{
		return IsAmazonHiRes() || (Screen.width >= 1080 && Screen.height >= 1080);
	}

	public static bool IsAmazonDevice()
	{
		return SystemInfo.deviceModel.ToLower().Contains("amazon");
	}

	private static bool IsAmazonHiRes()
	{
		if(!IsAmazonDevice())
			return false;

		return !SystemInfo.deviceModel.ToLower().Contains("kindle fire") && !SystemInfo.deviceModel.ToLower().Contains("kindlefire");
	}
}
