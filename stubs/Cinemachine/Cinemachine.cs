// Stand-in for Cinemachine 2.x (com.unity.cinemachine): virtual cameras, their lens and noise settings and the extension base class, as plain data; no camera is driven.
using System;
using UnityEngine;

namespace Cinemachine
{
    /// <summary>Marks a component whose play-mode changes the editor would keep; nothing to do here.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SaveDuringPlayAttribute : Attribute
    {
    }

    public sealed class CinemachineCore
    {
        /// <summary>The stages of a virtual camera's pipeline.</summary>
        public enum Stage { Body }
    }

    /// <summary>The camera state that a virtual camera's pipeline computes.</summary>
    public struct CameraState
    {
        public Vector3 RawPosition;
    }

    [Serializable]
    public struct LensSettings
    {
        public float OrthographicSize;

        public static LensSettings Default => new LensSettings { OrthographicSize = 10f };
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public abstract Transform Follow { get; set; }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = LensSettings.Default;
        public Transform m_Follow;

        public override Transform Follow { get => m_Follow; set => m_Follow = value; }

        /// <summary>
        /// The pipeline component of type T: a component on this camera's object or its children
        /// (where Cinemachine keeps its hidden pipeline object), null when there is none.
        /// </summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponentInChildren<T>(true);
    }

    /// <summary>Base of the pipeline components (body, aim, noise) of a virtual camera.</summary>
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    /// <summary>Camera-shake noise; only its amplitude gain is kept.</summary>
    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1f;
    }

    /// <summary>Base of the components that post-process a virtual camera's state after each pipeline stage.</summary>
    public abstract class CinemachineExtension : MonoBehaviour
    {
        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
    }
}
