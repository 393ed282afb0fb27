// Stands in for the cloud SDK: the alpha every cumulus cloud is drawn with.
public static class SilverLiningCumulusCloudLayer {
	public static float cloudAlpha = 1f;
}
