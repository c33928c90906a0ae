/*
 * Static debug switches and scene-wide cheats: TogglePlayerDebug creates or removes the object
 * carrying the PlayerDebug overlay, and the other methods apply one change to every active Enemy,
 * Rigidbody or Collider in the scene.
 */
using UnityEngine;

public class DebugManager {
	public static bool FreeCam = false;
    public static bool PlayerDebugData = false;

	public static void TogglePlayerDebug() {
        PlayerDebugData = !PlayerDebugData;
        // The flag is flipped first, so true here means the overlay was just switched on.
        if (PlayerDebugData) {
            new GameObject("Player Debug Data", typeof(PlayerDebug));
        } else {
            PlayerDebug debug = GameObject.FindObjectOfType<PlayerDebug>();
            // A missing or destroyed Unity object tests false, so switching off when no overlay
            // exists does nothing.
            if (debug) {
                GameObject.Destroy(debug.gameObject);
            }
        }
    }

    //Fun stuff
    public static void KillAllEnemies() {
        Enemy[] enemies = GameObject.FindObjectsOfType<Enemy>();
        foreach (Enemy enemy in enemies) {
            enemy.Kill();
        }
    }

    public static void SetAllRigidbodiesKinematic(bool kinematic) {
        Rigidbody[] rigidbodies = GameObject.FindObjectsOfType<Rigidbody>();
        foreach (Rigidbody rigidbody in rigidbodies) {
            rigidbody.isKinematic = kinematic;
        }
    }

    public static void EnableAllColliders() {
        Collider[] colliders = GameObject.FindObjectsOfType<Collider>();
        foreach (Collider collider in colliders) {
            collider.enabled = true;
        }
    }

    public static void DisbleAllColliders() {
        Collider[] colliders = GameObject.FindObjectsOfType<Collider>();
        foreach (Collider collider in colliders) {
            collider.enabled = false;
        }
    }
}
