/*
 * Destroys its object in the first frame its ParticleSystem reports it is no longer alive.
 */
using UnityEngine;

public class ParticleSystemAutoDestroy : MonoBehaviour {

	void Update () {
		if (!GetComponent<ParticleSystem> ().IsAlive ()) {
			Destroy (gameObject);
		}
	}
}
