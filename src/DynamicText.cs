using UnityEngine;

public class DynamicText : MonoBehaviour {
	public float size = 1f;
}
