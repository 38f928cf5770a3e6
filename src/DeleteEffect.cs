/*
 * Destroys its own GameObject once the particle system stops, taking it from this object if
 * unassigned.
 */
using UnityEngine;

public class DeleteEffect : MonoBehaviour {
    [SerializeField] private ParticleSystem ps;

    void Awake() {
        if (ps == null) { ps = GetComponent<ParticleSystem>(); }
    }

    void Update() {
        if (ps.isStopped) { Destroy(gameObject); }
    }
}
