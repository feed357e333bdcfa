// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat): the obscured types behave as the plain values, and
// ObscuredPrefs stores through PlayerPrefs, each key under its CryptoKey.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredInt : IEquatable<ObscuredInt>, IComparable<ObscuredInt>
	{
		/// <summary>
		/// Holds the plain value; the toolkit's ObscuredInt keeps it encrypted in memory.
		/// </summary>
		readonly int m_Value;
		public ObscuredInt(int value) { m_Value = value; }
		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.m_Value; }
		public static ObscuredInt operator ++(ObscuredInt v) { return v.m_Value + 1; }
		public static ObscuredInt operator --(ObscuredInt v) { return v.m_Value - 1; }
		public int GetDecrypted() { return m_Value; }
		public bool Equals(ObscuredInt other) { return m_Value == other.m_Value; }
		public int CompareTo(ObscuredInt other) { return m_Value.CompareTo(other.m_Value); }
		public override bool Equals(object o) { return o is ObscuredInt v ? Equals(v) : o is int i && i == m_Value; }
		public override int GetHashCode() { return m_Value.GetHashCode(); }
		public override string ToString() { return m_Value.ToString(); }
		public string ToString(string format) { return m_Value.ToString(format); }
	}

	[Serializable]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>
	{
		readonly float m_Value;
		public ObscuredFloat(float value) { m_Value = value; }
		public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
		public static implicit operator float(ObscuredFloat value) { return value.m_Value; }
		public bool Equals(ObscuredFloat other) { return m_Value.Equals(other.m_Value); }
		public override bool Equals(object o) { return o is ObscuredFloat v && Equals(v); }
		public override int GetHashCode() { return m_Value.GetHashCode(); }
		public override string ToString() { return m_Value.ToString(); }
	}

	[Serializable]
	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		readonly bool m_Value;
		public ObscuredBool(bool value) { m_Value = value; }
		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return value.m_Value; }
		public bool Equals(ObscuredBool other) { return m_Value == other.m_Value; }
		public override bool Equals(object o) { return o is ObscuredBool v ? Equals(v) : o is bool b && b == m_Value; }
		public override int GetHashCode() { return m_Value.GetHashCode(); }
		public override string ToString() { return m_Value.ToString(); }
	}

	[Serializable]
	public sealed class ObscuredString
	{
		readonly string m_Value;
		public ObscuredString(string value) { m_Value = value; }
		public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
		public static implicit operator string(ObscuredString value) { return value?.m_Value; }
		public override bool Equals(object o) { return o is ObscuredString s ? s.m_Value == m_Value : o is string t && t == m_Value; }
		public override int GetHashCode() { return m_Value.GetHashCode(); }
		public override string ToString() { return m_Value; }
	}

	public static class ObscuredPrefs
	{
		public static string CryptoKey = "e806f6";
		static string Key(string key) { return CryptoKey + ":" + key; }
		public static bool HasKey(string key) { return PlayerPrefs.HasKey(Key(key)); }
		public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(Key(key)); }
		public static void Save() { PlayerPrefs.Save(); }
		/// <summary>
		/// Writes go to PlayerPrefs unencrypted under the CryptoKey-prefixed name, while the
		/// toolkit's ObscuredPrefs encrypts what it stores.
		/// </summary>
		public static void SetInt(string key, int value) { PlayerPrefs.SetInt(Key(key), value); }
		public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(Key(key), defaultValue); }
		public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(Key(key), value); }
		public static float GetFloat(string key, float defaultValue = 0f) { return PlayerPrefs.GetFloat(Key(key), defaultValue); }
		public static void SetBool(string key, bool value) { PlayerPrefs.SetInt(Key(key), value ? 1 : 0); }
		public static bool GetBool(string key, bool defaultValue = false) { return PlayerPrefs.GetInt(Key(key), defaultValue ? 1 : 0) != 0; }
		public static void SetString(string key, string value) { PlayerPrefs.SetString(Key(key), value); }
		public static string GetString(string key, string defaultValue = "") { return PlayerPrefs.GetString(Key(key), defaultValue); }
	}
}
