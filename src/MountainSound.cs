/*
 * Holds scene-wide sound switches and clip lists, reachable through a static instance that is
 * cleared when this component is destroyed.
 */
using UnityEngine;

public class MountainSound : MonoBehaviour {
	public static MountainSound instance { get; private set; }

	public bool ambience = true;
	public bool dawn = true;
	public AudioClip[] SpaceDebrisImpacts;
	public AudioClip[] TreeRustles;

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}
}
