/*
 * Component that only holds a text string and a size, which defaults to 1.
 */
using UnityEngine;

public class DynamicText : MonoBehaviour {
	public string text;
	public float size = 1f;
}
