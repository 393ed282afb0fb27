/// <summary>
/// A Button with no members or behaviour of its own.
/// </summary>
public class ButtonSocial : Button {
}
