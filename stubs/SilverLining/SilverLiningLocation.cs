// Stands in for the cloud SDK: a place on the earth.
public class SilverLiningLocation {
	internal double latitude, longitude;

	public void SetLatitude(double degrees) {
		latitude = degrees;
	}

	public void SetLongitude(double degrees) {
		longitude = degrees;
	}
}
