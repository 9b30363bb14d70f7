// Stand-in for UnityEngine.AddressableAssets.Addressables (com.unity.addressables): asset loads by key from a catalogue, completed on a later frame, and handle release.
//
// Stand-in entry point: there is no content catalogue here. A caller registers what a key loads with
// Addressables.Register(key, asset) (the key is an address, a GUID or an AssetReference, which stands
// for its RuntimeKey). A load of a key that nothing registered fails: Status Failed, Result null, the
// error logged. Registering puts no copy anywhere: a load gives the registered object itself.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    /// <summary>Something that stands for a runtime key, such as an AssetReference.</summary>
    public interface IKeyEvaluator
    {
        object RuntimeKey { get; }
    }

    /// <summary>Raised (as a failed operation's exception) for a key with no asset of the asked type.</summary>
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type)
            : base("No Addressable asset of type " + type + " is registered under the key '" + key + "'.")
        {
        }
    }

    public static class Addressables
    {
        /// <summary>How the results of several keys are merged: None and UseFirst take the first key's.</summary>
        public enum MergeMode
        {
            None = 0,
            UseFirst = 0,
            Union = 1,
            Intersection = 2,
        }

        private static readonly Dictionary<object, List<Object>> s_Catalogue = new Dictionary<object, List<Object>>();

        /// <summary>Stand-in entry point: makes a key load this asset (several assets under one key act like a label).</summary>
        public static void Register(object key, Object asset)
        {
            object runtimeKey = Evaluate(key);
            if (runtimeKey == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (!s_Catalogue.TryGetValue(runtimeKey, out List<Object> assets))
            {
                assets = new List<Object>();
                s_Catalogue.Add(runtimeKey, assets);
            }
            if (!assets.Contains(asset))
            {
                assets.Add(asset);
            }
        }

        /// <summary>Stand-in entry point: forgets what a key loads; with no key, forgets every key.</summary>
        public static void Unregister(object key = null)
        {
            if (key == null)
            {
                s_Catalogue.Clear();
            }
            else
            {
                s_Catalogue.Remove(Evaluate(key));
            }
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            object runtimeKey = Evaluate(key);
            return Start(() =>
            {
                List<TObject> found = Find<TObject>(runtimeKey);
                if (found.Count == 0)
                {
                    throw new InvalidKeyException(runtimeKey, typeof(TObject));
                }
                return found[0];
            });
        }

        /// <summary>Loads the assets of several keys, merged by mode; callback is called for each asset loaded.</summary>
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IEnumerable keys, Action<TObject> callback, MergeMode mode)
        {
            List<object> runtimeKeys = new List<object>();
            foreach (object key in keys)
            {
                runtimeKeys.Add(Evaluate(key));
            }
            return Start<IList<TObject>>(() =>
            {
                List<TObject> result = new List<TObject>();
                for (int i = 0; i < runtimeKeys.Count; i++)
                {
                    List<TObject> found = Find<TObject>(runtimeKeys[i]);
                    if (mode == MergeMode.Union)
                    {
                        foreach (TObject asset in found)
                        {
                            if (!result.Contains(asset))
                            {
                                result.Add(asset);
                            }
                        }
                        continue;
                    }
                    if (found.Count == 0)
                    {
                        throw new InvalidKeyException(runtimeKeys[i], typeof(TObject));
                    }
                    if (i == 0)
                    {
                        result.AddRange(found);
                    }
                    else if (mode == MergeMode.Intersection)
                    {
                        result.RemoveAll(asset => !found.Contains(asset));
                    }
                    if (mode == MergeMode.UseFirst)
                    {
                        break;
                    }
                }
                if (result.Count == 0 && runtimeKeys.Count > 0)
                {
                    throw new InvalidKeyException(runtimeKeys.Count == 1 ? runtimeKeys[0] : string.Join(", ", runtimeKeys), typeof(TObject));
                }
                foreach (TObject asset in result)
                {
                    callback?.Invoke(asset);
                }
                return result;
            });
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        /// <summary>Releases a handle: it is no longer valid. The loaded asset itself stays as it is.</summary>
        public static void Release(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
            {
                Debug.LogError("Addressables.Release was called on an invalid operation handle.");
                return;
            }
            handle.m_InternalOp.Released = true;
        }

        private static object Evaluate(object key) => key is IKeyEvaluator evaluator ? evaluator.RuntimeKey : key;

        private static List<TObject> Find<TObject>(object runtimeKey)
        {
            List<TObject> found = new List<TObject>();
            if (runtimeKey != null && s_Catalogue.TryGetValue(runtimeKey, out List<Object> assets))
            {
                foreach (Object asset in assets)
                {
                    // A destroyed asset is gone from the catalogue, as a null in Unity.
                    if (asset != null && asset is TObject typed)
                    {
                        found.Add(typed);
                    }
                }
            }
            return found;
        }

        private static AsyncOperationHandle<T> Start<T>(Func<T> work)
        {
            AsyncOp<T> op = new AsyncOp<T>(work);
            AsyncOpDriver.Queue(op);
            return op.Handle;
        }
    }
}
