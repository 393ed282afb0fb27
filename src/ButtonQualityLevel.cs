public class ButtonQualityLevel : Button {
	public event System.Action<ButtonQualityLevel> OnChanged;

	public QualityLevel level;
}
