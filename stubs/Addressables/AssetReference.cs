// Stand-in for UnityEngine.AddressableAssets.AssetReference and its typed forms (com.unity.addressables): a serializable reference to an addressable asset by GUID, whose RuntimeKey is the load key.
using System;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference : IKeyEvaluator
    {
        [SerializeField] private string m_AssetGUID = "";

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        /// <summary>The GUID.</summary>
        public virtual object RuntimeKey => m_AssetGUID ?? "";

        /// <summary>True when the key is a well-formed GUID, i.e. an asset was assigned.</summary>
        public virtual bool RuntimeKeyIsValid() => Guid.TryParse(RuntimeKey.ToString(), out _);

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid)
        {
        }
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceSprite(string guid) : base(guid)
        {
        }
    }
}
