/// <summary>
/// What menu focus moves between.
/// </summary>
public class InterfaceItem {
}
