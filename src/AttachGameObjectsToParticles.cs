/*
 * Keeps one prefab instance per live particle of the sibling ParticleSystem, each parented to the
 * system's transform. Start sizes a particle buffer once; each LateUpdate copies the live
 * particles into it, grows the instance pool to match, then positions and activates the first
 * count instances and deactivates the rest. Instances are never destroyed, so the pool only grows.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(ParticleSystem))]
public class AttachGameObjectsToParticles : MonoBehaviour
{
    private List<GameObject> m_Instances = new List<GameObject>();
    public GameObject m_Prefab = null;
    private ParticleSystem m_ParticleSystem = null;
    private ParticleSystem.Particle[] m_Particles = null;

    void Start()
    {
        m_ParticleSystem = GetComponent<ParticleSystem>();
        // Sized from maxParticles so GetParticles can return every live particle into this buffer.
        m_Particles = new ParticleSystem.Particle[m_ParticleSystem.main.maxParticles];
    }

    void LateUpdate()
    {
        int count = m_ParticleSystem.GetParticles(m_Particles);

        while (m_Instances.Count < count)
        {
            m_Instances.Add(Instantiate(m_Prefab, m_ParticleSystem.transform));
        }

        // Particle positions are in world or system-local space depending on this setting, so the
        // matching transform property is written below.
        bool worldSpace = (m_ParticleSystem.main.simulationSpace == ParticleSystemSimulationSpace.World);
        for (int i = 0; i < m_Instances.Count; i++)
        {
            if (i < count)
            {
                if (worldSpace)
                {
                    m_Instances[i].transform.position = m_Particles[i].position;
                }
                else
                {
                    m_Instances[i].transform.localPosition = m_Particles[i].position;
                }
                m_Instances[i].SetActive(true);
            }
            else
            {
                m_Instances[i].SetActive(false);
            }
        }
    }
}
