/// <summary>
/// One change on the cover art: its description and how to undo it.
/// </summary>
public class CoverArtAction {
	string m_description;
	System.Action m_undo;

	public CoverArtAction(string description, System.Action undo) {
		m_description = description;
		m_undo = undo;
	}

	public string Description() {
		return m_description;
	}

	public void Undo() {
		m_undo();
	}
}
