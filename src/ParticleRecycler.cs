/*
 * Each frame, returns its object to the pool once every child particle system has stopped.
 */
using System;
using UnityEngine;

public class ParticleRecycler : MonoBehaviour
{
  private ParticleSystem[] m_ParticleSystems;

  private void Awake()
  {
    m_ParticleSystems = GetComponentsInChildren<ParticleSystem>();
  }

  private void Update()
  {
    // With no child particle systems, TrueForAll returns true, so the object is recycled on its
    // first Update.
    if(Array.TrueForAll(m_ParticleSystems,x => !x.IsAlive()))
      transform.Recycle();
  }
}
