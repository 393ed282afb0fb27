// Stands in for the cloud SDK: one cumulus cloud of a layer.
using UnityEngine;

public class CumulusCloud {
	public Vector3 position { get; internal set; }
	/// <summary>Lit colour; alpha is kept apart in alpha.</summary>
	public Color color { get; internal set; }
	/// <summary>SilverLiningCumulusCloudLayer.cloudAlpha times the layer's fade.</summary>
	public float alpha { get; internal set; }
}
