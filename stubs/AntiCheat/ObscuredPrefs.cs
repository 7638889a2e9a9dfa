// Stand-in for the anti-cheat toolkit's ObscuredPrefs (CodeStage.AntiCheat.ObscuredTypes): saved
// values kept in PlayerPrefs under a hashed key, the value masked and signed. A stored value whose
// signature does not match was altered outside the game: onAlterationDetected is called and the
// default is returned.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		public static Action onAlterationDetected;

		public static int GetInt(string key, int defaultValue)
		{
			string stored = PlayerPrefs.GetString(StoredKey(key), string.Empty);
			if (stored.Length == 0)
			{
				return defaultValue;
			}
			byte[] data = null;
			try
			{
				data = Convert.FromBase64String(stored);
			}
			catch (FormatException)
			{
			}
			if (data != null && data.Length == 8)
			{
				int value = BitConverter.ToInt32(data, 0) ^ Mask(key);
				if (BitConverter.ToInt32(data, 4) == Signature(key, value))
				{
					return value;
				}
			}
			if (onAlterationDetected != null)
			{
				onAlterationDetected();
			}
			return defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			byte[] data = new byte[8];
			BitConverter.GetBytes(value ^ Mask(key)).CopyTo(data, 0);
			BitConverter.GetBytes(Signature(key, value)).CopyTo(data, 4);
			PlayerPrefs.SetString(StoredKey(key), Convert.ToBase64String(data));
		}

		private static string StoredKey(string key)
		{
			return "obscured_" + BitConverter.ToString(Hash("key|" + key), 0, 12).Replace("-", string.Empty);
		}

		private static int Mask(string key)
		{
			return BitConverter.ToInt32(Hash("mask|" + key), 0);
		}

		private static int Signature(string key, int value)
		{
			return BitConverter.ToInt32(Hash("sign|" + key + "|" + value), 0);
		}

		private static byte[] Hash(string text)
		{
			using (SHA256 sha = SHA256.Create())
			{
				return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
			}
		}
	}
}
