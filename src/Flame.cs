/*
 * Switches a flame particle system between five times its original particle size during revival
 * and its original size otherwise. Start must run first, since it captures the base values.
 */
using UnityEngine;

class Flame : MonoBehaviour
{
    private ParticleSystem particles;
    private float startSize;
    private float emissionRate;

    public void Start()
    {
        particles = GetComponent<ParticleSystem>();
        startSize = particles.startSize;
        emissionRate = particles.emissionRate;
    }

    public void SetRevival(bool active)
    {
        if (active == true)
        {
            particles.startSize = startSize * 5;
            // The emission rate is restored to the captured value in both branches, so only the
            // size changes.
            particles.emissionRate = emissionRate;
        }
        else
        {
            particles.startSize = startSize;
            particles.emissionRate = emissionRate;
        }
    }
}
