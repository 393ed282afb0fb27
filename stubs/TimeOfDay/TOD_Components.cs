// Stands in for the time-of-day sky asset: the parts of the sky that the host wires up.
using UnityEngine;

public class TOD_Components {
	public Renderer AtmosphereRenderer;
}
