/// <summary>
/// Events for extinction and saving, plus a mountain-destroyed event that carries its message.
/// </summary>
public class StartExtinction : IEvent { }

public class ExtinctionBegan : IEvent { }

public class MountainSaved : IEvent { }

public class MountainDestroyed : IEvent {
	public string extinctionMessage { get; private set; }
	public MountainDestroyed(string msg) { extinctionMessage = msg; }
}
