// Stand-in for the game engine's asset system (UnityEngine.AddressableAssets): a reference to an asset loaded on demand.
using System;

namespace UnityEngine.AddressableAssets
{
	[Serializable]
	public class AssetReference
	{
		[SerializeField]
		private string m_AssetGUID = "";

		public AssetReference()
		{
		}

		public AssetReference(string guid)
		{
			m_AssetGUID = guid;
		}

		public Hash128 RuntimeKey
		{
			get { return Hash128.Parse(m_AssetGUID); }
		}

		public string DebugName
		{
			get { return m_AssetGUID; }
		}

		[NonSerialized]
		private Object m_Asset;

		// The loaded asset, given by whoever loaded it.
		public Object Asset
		{
			get { return m_Asset; }
		}

		public void SetAsset(Object asset)
		{
			m_Asset = asset;
		}
	}
}
