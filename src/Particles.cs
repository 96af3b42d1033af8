/*
 * Spawns a copy of a particle prefab at a position with no rotation, then destroys it after its
 * particle system's main duration, or immediately if none exists.
 */
using UnityEngine;

namespace pellavel
{
    public static class Particles
    {
        public static void EmitParticles( GameObject particlesPrefab, Vector3 pos)
        {
            if (!particlesPrefab) return;
			
            InstantiateParticles(particlesPrefab, pos);
        }

		private static void InstantiateParticles(GameObject particles, Vector3 pos)
        {
            if (!particles) return;
			
            GameObject particlesGo = GameObject.Instantiate(particles, pos, Quaternion.identity);
            if (!particlesGo) return;
			
            var particlesSys = particlesGo.GetComponent<ParticleSystem>();
			
            // Searching children lets prefabs whose root holds no particle system still get a
            // timed lifetime.
            if (!particlesSys) particlesSys = particlesGo.GetComponentInChildren<ParticleSystem>();
            if (particlesSys) GameObject.Destroy(particlesGo, particlesSys.main.duration);
            else
            {
                LOG.Error("unable to find particle system in " + particlesGo.name);
                GameObject.Destroy(particlesGo);
            }
        }
    }
}
