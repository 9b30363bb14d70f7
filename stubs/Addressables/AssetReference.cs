// Stand-in for UnityEngine.AddressableAssets.AssetReference and its typed forms (com.unity.addressables): a serializable reference to an addressable asset by GUID, whose RuntimeKey is the load key.
using System;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference : IKeyEvaluator
    {
        [SerializeField] private string m_AssetGUID = "";
        [SerializeField] private string m_SubObjectName;

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public virtual string AssetGUID => m_AssetGUID;

        public virtual string SubObjectName
        {
            get => m_SubObjectName;
            set => m_SubObjectName = value;
        }

        /// <summary>The GUID, followed by [SubObjectName] when a sub-object is referenced.</summary>
        public virtual object RuntimeKey
        {
            get
            {
                string guid = m_AssetGUID ?? "";
                return string.IsNullOrEmpty(m_SubObjectName) ? guid : guid + "[" + m_SubObjectName + "]";
            }
        }

        /// <summary>True when the key's GUID part is a well-formed GUID, i.e. an asset was assigned.</summary>
        public virtual bool RuntimeKeyIsValid()
        {
            string key = RuntimeKey.ToString();
            int subObjectStart = key.IndexOf('[');
            if (subObjectStart >= 0)
            {
                key = key.Substring(0, subObjectStart);
            }
            return Guid.TryParse(key, out _);
        }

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
