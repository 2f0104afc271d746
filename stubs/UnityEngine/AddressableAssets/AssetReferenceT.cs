// Stand-in for the game engine's asset system (UnityEngine.AddressableAssets): typed asset references.
using System;

namespace UnityEngine.AddressableAssets
{
	[Serializable]
	public class AssetReferenceT<TObject> : AssetReference where TObject : Object
	{
		public AssetReferenceT()
		{
		}

		public AssetReferenceT(string guid) : base(guid)
		{
		}
	}

	[Serializable]
	public class AssetReferenceGameObject : AssetReferenceT<GameObject>
	{
		public AssetReferenceGameObject()
		{
		}

		public AssetReferenceGameObject(string guid) : base(guid)
		{
		}
	}

	[Serializable]
	public class AssetReferenceSprite : AssetReferenceT<Sprite>
	{
		public AssetReferenceSprite()
		{
		}

		public AssetReferenceSprite(string guid) : base(guid)
		{
		}
	}

	[Serializable]
	public class AssetReferenceScriptableObject : AssetReferenceT<ScriptableObject>
	{
		public AssetReferenceScriptableObject()
		{
		}

		public AssetReferenceScriptableObject(string guid) : base(guid)
		{
		}
	}
}
