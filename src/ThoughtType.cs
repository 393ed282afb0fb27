/// <summary>
/// Thought categories; each name must exactly match the first word of its lines in Thoughts.txt.
/// </summary>
public enum ThoughtType {
	Greeting, Weather, Zen, Entreaty
}
