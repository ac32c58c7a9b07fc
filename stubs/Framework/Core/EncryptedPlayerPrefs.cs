// Replacement for the outside framework: the game's saved values, stored through PlayerPrefs under the caller's keys as they are.
using System;
using System.Globalization;
using UnityEngine;

public static class EncryptedPlayerPrefs
{
	public static void Save()
	{
		PlayerPrefs.Save();
	}

	public static int GetInt(string key, int defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public static bool GetBool(string key)
	{
		return GetBool(key, false);
	}

	public static bool GetBool(string key, bool defaultValue)
	{
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	public static void SetBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static float GetFloat(string key, float defaultValue)
	{
		return PlayerPrefs.GetFloat(key, defaultValue);
	}

	public static void SetFloat(string key, float value)
	{
		PlayerPrefs.SetFloat(key, value);
	}

	public static string GetString(string key, string defaultValue)
	{
		return PlayerPrefs.GetString(key, defaultValue);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	// A date is kept as its UTC ticks; a missing key gives a date with Ticks == 0.
	public static DateTime GetUtcDate(string key)
	{
		long ticks;
		if (long.TryParse(PlayerPrefs.GetString(key, string.Empty), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
			return new DateTime(ticks, DateTimeKind.Utc);
		return new DateTime(0, DateTimeKind.Utc);
	}

	public static void SetUtcDate(string key, DateTime value)
	{
		PlayerPrefs.SetString(key, value.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture));
	}
}
