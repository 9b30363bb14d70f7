// Stand-in for UnityEngine.ResourceManagement.AsyncOperations (com.unity.addressables' ResourceManager): operation handles with result, Completed callbacks and WaitForCompletion. A handle is an IEnumerator, so a coroutine can yield it and goes on once the operation is done.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }

    /// <summary>The state of one operation, shared by all copies of its handles.</summary>
    internal abstract class AsyncOp
    {
        public AsyncOperationStatus Status { get; protected set; }
        public bool IsDone => Status != AsyncOperationStatus.None;
        public bool Released { get; set; }

        /// <summary>Does the operation's work now, unless it is done already, and raises Completed.</summary>
        public abstract void Finish();

        /// <summary>A callback that throws is logged, as Unity's ResourceManager does, and the others still run.</summary>
        protected static void Invoke<THandle>(Action<THandle> callback, THandle handle)
        {
            try
            {
                callback(handle);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    internal sealed class AsyncOp<T> : AsyncOp
    {
        private readonly List<Action<AsyncOperationHandle<T>>> m_Completed = new List<Action<AsyncOperationHandle<T>>>();
        private Func<T> m_Work;

        /// <summary>An operation whose work (which throws to fail) runs on a later frame, or at WaitForCompletion.</summary>
        public AsyncOp(Func<T> work)
        {
            m_Work = work;
        }

        public static AsyncOp<T> FromResult(T result)
        {
            AsyncOp<T> op = new AsyncOp<T>(null);
            op.Result = result;
            op.Status = AsyncOperationStatus.Succeeded;
            return op;
        }

        public T Result { get; private set; }
        public AsyncOperationHandle<T> Handle => new AsyncOperationHandle<T>(this);

        public override void Finish()
        {
            if (IsDone)
            {
                return;
            }
            Func<T> work = m_Work;
            m_Work = null;
            try
            {
                Result = work();
                Status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                Result = default;
                Status = AsyncOperationStatus.Failed;
                Debug.LogError(e.Message);
            }
            Action<AsyncOperationHandle<T>>[] callbacks = m_Completed.ToArray();
            m_Completed.Clear();
            foreach (Action<AsyncOperationHandle<T>> callback in callbacks)
            {
                Invoke(callback, Handle);
            }
        }

        public void AddCompleted(Action<AsyncOperationHandle<T>> callback)
        {
            if (callback == null)
            {
                return;
            }
            if (IsDone)
            {
                Invoke(callback, Handle);
            }
            else
            {
                m_Completed.Add(callback);
            }
        }

        public void RemoveCompleted(Action<AsyncOperationHandle<T>> callback) => m_Completed.Remove(callback);
    }

    /// <summary>
    /// Finishes queued operations in the first frame after the one that queued them (or, for an
    /// operation started between frames, in the next frame): a hidden object, kept across scene
    /// loads, does it in its Update.
    /// </summary>
    internal sealed class AsyncOpDriver : MonoBehaviour
    {
        private static AsyncOpDriver s_Instance;

        private readonly List<(AsyncOp op, int frame)> m_Queued = new List<(AsyncOp op, int frame)>();

        public static void Queue(AsyncOp op)
        {
            if (s_Instance == null)
            {
                GameObject go = new GameObject("ResourceManager (stand-in)");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<AsyncOpDriver>();
            }
            s_Instance.m_Queued.Add((op, Time.frameCount));
        }

        private void Update()
        {
            List<AsyncOp> due = new List<AsyncOp>();
            m_Queued.RemoveAll(q =>
            {
                if (q.frame >= Time.frameCount)
                {
                    return false;
                }
                due.Add(q.op);
                return true;
            });
            foreach (AsyncOp op in due)
            {
                op.Finish();
            }
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        internal readonly AsyncOp<TObject> m_InternalOp;

        internal AsyncOperationHandle(AsyncOp<TObject> op)
        {
            m_InternalOp = op;
        }

        private AsyncOp<TObject> InternalOp => IsValid() ? m_InternalOp : throw new Exception("Attempting to use an invalid operation handle");

        /// <summary>False for a default handle and after the handle was released.</summary>
        public bool IsValid() => m_InternalOp != null && !m_InternalOp.Released;

        public bool IsDone => !IsValid() || m_InternalOp.IsDone;
        public TObject Result => InternalOp.Result;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => InternalOp.AddCompleted(value);
            remove => InternalOp.RemoveCompleted(value);
        }

        /// <summary>Finishes the operation now, if it has not finished, and returns its result.</summary>
        public TObject WaitForCompletion()
        {
            if (!IsValid())
            {
                return default;
            }
            m_InternalOp.Finish();
            return m_InternalOp.Result;
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.m_InternalOp);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle<TObject> other) => ReferenceEquals(m_InternalOp, other.m_InternalOp);
        public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> other && Equals(other);
        public override int GetHashCode() => m_InternalOp == null ? 0 : m_InternalOp.GetHashCode();
    }

    public struct AsyncOperationHandle : IEnumerator, IEquatable<AsyncOperationHandle>
    {
        internal readonly AsyncOp m_InternalOp;

        internal AsyncOperationHandle(AsyncOp op)
        {
            m_InternalOp = op;
        }

        public bool IsValid() => m_InternalOp != null && !m_InternalOp.Released;

        public bool IsDone => !IsValid() || m_InternalOp.IsDone;

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }

        public bool Equals(AsyncOperationHandle other) => ReferenceEquals(m_InternalOp, other.m_InternalOp);
        public override bool Equals(object obj) => obj is AsyncOperationHandle other && Equals(other);
        public override int GetHashCode() => m_InternalOp == null ? 0 : m_InternalOp.GetHashCode();
    }
}
