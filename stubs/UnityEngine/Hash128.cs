// Stand-in for the game engine (UnityEngine): an asset key. It keeps the text it was made from, so that the
// asset can be found again by name or id.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Hash128 : IEquatable<Hash128>
	{
		private readonly string m_Key;

		private Hash128(string key)
		{
			m_Key = key;
		}

		public static Hash128 Parse(string hashString)
		{
			return new Hash128(hashString);
		}

		public bool isValid
		{
			get { return !string.IsNullOrEmpty(m_Key); }
		}

		public bool Equals(Hash128 other)
		{
			return string.Equals(m_Key ?? "", other.m_Key ?? "");
		}

		public override bool Equals(object obj)
		{
			return obj is Hash128 other && Equals(other);
		}

		public override int GetHashCode()
		{
			return (m_Key ?? "").GetHashCode();
		}

		public static bool operator ==(Hash128 a, Hash128 b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(Hash128 a, Hash128 b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return m_Key ?? "";
		}
	}
}
