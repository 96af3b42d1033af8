using UnityEngine;

namespace rpg.ui {
  // Plays together the particle systems under it.
  public class ParticlesUpdater : MonoBehaviour {

    public void Play() {
      foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>()) {
        particles.Play(false);
      }
    }
  }
}
