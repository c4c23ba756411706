/*
 * Extension and static helpers with no state of their own: finding a descendant by name, copying a
 * texture into a new readable RGBA32 one, keeping dates in PlayerPrefs as strings, and writing
 * text as Base64 without slashes.
 */
using System;
using System.Text;
using UnityEngine;

public static class GameUtils {
	// Searches all descendants, inactive ones too.
	public static Transform FindDeepChild(this Transform parent, string name) {
		foreach (Transform child in parent) {
			// Depth first: a child's whole subtree is searched before its next sibling, so the
			// first match in that order wins.
			Transform found = (child.name == name) ? child : child.FindDeepChild(name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	public static GameObject FindDeepChild(this GameObject parent, string name) {
		Transform found = parent.transform.FindDeepChild(name);
		return (found == null) ? null : found.gameObject;
	}

	// A copy of the texture whose pixels can be read and changed.
	public static Texture2D TextureToReadable(Texture tx) {
		Texture2D readable = new Texture2D(tx.width, tx.height, TextureFormat.RGBA32, false);
		readable.SetPixels(((Texture2D)tx).GetPixels());
		readable.Apply();
		readable.name = tx.name;
		return readable;
	}

	public static float GetColorHue(Color color) {
		Color.RGBToHSV(color, out float h, out float s, out float v);
		return h;
	}

	public static DateTime GetPrefsDate(string key, DateTime defaultValue) {
		// The date is kept as the decimal string of ToBinary's long; a missing key gives the
		// default.
		return PlayerPrefs.HasKey(key) ? DateTime.FromBinary(long.Parse(PlayerPrefs.GetString(key))) : defaultValue;
	}

	public static void SetPrefsDate(string key, DateTime value) {
		PlayerPrefs.SetString(key, value.ToBinary().ToString());
	}

	public static WWW ReadFromFile(string fname) {
		return new WWW(fname.Contains("://") ? fname : "file://" + fname);
	}

	public static string CleanObjName(this string name) {
		return name.Replace("(Clone)", "").Replace(" (Instance)", "");
	}

	public static string Base64NoSlashEncode(this string text) {
		// Decode swaps '_' back to '/'; '+' and '=' are left as they are.
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).Replace('/', '_');
	}

	public static string Base64NoSlashDecode(this string text) {
		return Encoding.UTF8.GetString(Convert.FromBase64String(text.Replace('_', '/')));
	}
}
