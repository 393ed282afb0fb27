using UnityEngine;

/// <summary>
/// The shield around the mountain; debris that hits its collider is destroyed.
/// </summary>
public class Forcefield : MonoBehaviour {
	public static Collider collision;

	void Awake() {
		collision = collider;
	}
}
