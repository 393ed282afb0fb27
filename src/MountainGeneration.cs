/*
 * Runs the on-screen message sequence: the intro on a new game, the saving and survival notices,
 * and periodic thoughts. One State value decides what Update does. A finished typed message calls
 * TypingComplete, which sets a wait timer, and when that timer runs out Update advances to the
 * next state. A fade plane follows the text's lower edge while typing and returns offscreen
 * afterwards, and MessageBegan and MessageEnded are queued around messages.
 */
using UnityEngine;

public class MessageBegan : IEvent {}
public class MessageEnded : IEvent {}
public class ThinkThought : IEvent {}
public class WeImploreYou : IEvent {}

/// <summary>
/// Carries the thought type and the typing text's initial pause.
/// </summary>
public class HadAThought : IEvent {
	public ThoughtType type { get; private set; }
	public float textDelay { get; private set; }
	public HadAThought(ThoughtType t, float d) {
		type = t;
		textDelay = d;
	}
}

public class MountainGeneration : MonoBehaviour {
	public enum State {
		Wait, Thanks, Generating, Welcome, Enjoy, Survived, SavingGame, Thinking, WaitForLoading, Done
	}
	public TypingText Message;

	public Transform FadePlane;

	public Material MessageBackground;
	public Material ThoughtsBackground;

	Renderer m_fadePlaneRenderer;

	Lerper m_fadeLerp = new Lerper(EasingType.ExpoEaseOut);
	Vector3 m_fadeOffscreen;
	Vector3 m_fadeStartPos;
	Vector3 m_fadeEndPos;

	public MenuController MenuController;

	[DoNotSerialize] public State m_state;
	float m_waitTimer;

	/// <summary>
	/// Seconds of real time until the next thought; it counts down only while positive, so 0 or
	/// below means none is pending.
	/// </summary>
	public float m_nextThoughtTimer;
	/// <summary>
	/// Weather thoughts left before a zen thought; Random.Range with ints excludes 4, giving 1 to
	/// 3.
	/// </summary>
	public int m_weatherThoughtCount;

	MessageBegan beganEvent = new MessageBegan();
	MessageEnded endedEvent = new MessageEnded();

	bool isFocused = true;
	
	private void Start() {
		m_fadePlaneRenderer = FadePlane.GetComponentInChildren<Renderer>();
		m_fadeOffscreen = FadePlane.position;

		// Places the text 0.25 right and 0.2 down from the top-left of the menu camera's view at
		// the text's depth, and caps its width at the view width minus 0.5.
		float cz = Message.transform.position.z - MenuController.MenuCamera.transform.position.z;
		var upperLeft = MenuController.MenuCamera.ViewportToWorldPoint(new Vector3(0f, 1f, cz));
		var upperRight = MenuController.MenuCamera.ViewportToWorldPoint(new Vector3(1f, 1f, cz));
		var fixedLeft = upperLeft + new Vector3(0.25f, -0.2f, 0f);
		Message.transform.position = fixedLeft;

		Message.TypingComplete += TypingComplete;
		Message.initialPause = 0.45f;
		Message.maxWidth = upperRight.x - upperLeft.x - 0.5f;

		// register event handlers
		EventManager.instance.AddListener<MountainSaved>(evt => {
			m_fadePlaneRenderer.material = MessageBackground;
			Message.text = WrapText("YOU SURVIVED ANNIHILATION");
			m_state = State.Survived;
			EventManager.instance.QueueEvent(beganEvent);
		});

		EventManager.instance.AddListener<SavingBegan>(evt => {
			m_fadePlaneRenderer.material = MessageBackground;
			Message.text = "SAVING...";
			m_waitTimer = 0f;
			m_state = State.SavingGame;
			EventManager.instance.QueueEvent(beganEvent);
		});

		EventManager.instance.AddListener<SavingEnded>(evt => {
			if (m_state == State.SavingGame) m_waitTimer = 0.5f;
		});

		EventManager.instance.AddListener<ThinkThought>(evt => {
			m_nextThoughtTimer = 0.05f;
		});

		EventManager.instance.AddListener<WeImploreYou>(evt => {
			Think(ThoughtType.Entreaty);
		});

		// A new game deletes any save, takes camera control and starts the intro 0.5 s later from
		// Wait, the enum's first and default value.
		if (SaveGame.IsLoading) {
			EventManager.instance.QueueEvent(beganEvent);
			m_state = State.WaitForLoading;
		} else {
			SaveGame.Delete();
			CameraControl.instance.overriden = true;
			m_waitTimer = 0.5f;
			StartThoughtTimer();
			m_weatherThoughtCount = Random.Range(1, 4);
			OnApplicationFocus(isFocused);
		}
	}

	void StartThoughtTimer() {
		// One to eight minutes.
		m_nextThoughtTimer = Random.Range(1f, 8f) * 60f;
	}

	void MoveFadePlaneTo(float ypos) {
		m_fadeStartPos = FadePlane.position;
		m_fadeEndPos = new Vector3(m_fadeStartPos.x, ypos, m_fadeStartPos.z);
		m_fadeLerp.Begin(0, 1, 0.5f);
	}

	string WrapText(string text) {
		return text;
	}

	void Update() {
		// The Generating state ends when the mesh reports it is generated.
		if (MountainMeshMangler.instance.generated && m_state == State.Generating) {
			m_fadePlaneRenderer.material = MessageBackground;
			Message.text = WrapText("WELCOME TO MOUNTAIN.\nYOU ARE MOUNTAIN.\nYOU ARE GOD.");
			m_state = State.Welcome;
			EventManager.instance.QueueEvent(beganEvent);
		}

		if (m_state == State.WaitForLoading) {
			// wait until loading has finished
			if (SaveGame.IsLoading) {
				return;
			} else {
				OnApplicationFocus(isFocused);
				m_state = State.Done;
				Think(ThoughtType.Greeting);
			}
		}

		// Counts only while positive; when it drops below zero, the current state's next step runs
		// once.
		if (m_waitTimer > 0f) {
			m_waitTimer -= Time.deltaTime;
			if (m_waitTimer < 0f) {
				switch (m_state) {
				case State.Wait:
					m_fadePlaneRenderer.material = MessageBackground;
					Message.text = WrapText("YOU ARE NOW BEING GENERATED.");
					MountainMeshMangler.instance.Generate();
					m_state = State.Thanks;
					break;
				case State.Thanks:
					Message.text = string.Empty;
					MoveFadePlaneTo(m_fadeOffscreen.y);
					CameraControl.instance.overriden = false;
					m_state = State.Generating;
					break;
				case State.Welcome:
					m_fadePlaneRenderer.material = MessageBackground;
					Message.text = WrapText("PLEASE ENJOY YOUR TIME HERE.");
					m_state = State.Enjoy;
					break;
				case State.Enjoy:
					Message.text = string.Empty;
					MoveFadePlaneTo(m_fadeOffscreen.y);
					OnApplicationFocus(isFocused);
					m_state = State.Done;
					EventManager.instance.QueueEvent(endedEvent);
					break;
				// Survival, saving and thought messages all clear and return to Done.
				case State.Survived:
				case State.SavingGame:
				case State.Thinking:
					Message.text = string.Empty;
					MoveFadePlaneTo(m_fadeOffscreen.y);
					m_state = State.Done;
					// wait a while to print a thought if thought has been printed
					if (m_nextThoughtTimer <= 0f) StartThoughtTimer();
					EventManager.instance.QueueEvent(endedEvent);
					break;
				}
			}
		}

		// check for thoughts
		if (MenuMain.IsClosed && m_state == State.Done && SaveGame.ThinkingAllowed && !SpaceDebrisManager.instance.extinctionInProgress && m_nextThoughtTimer > 0f) {
			// Counts in real time only while the menu is closed, no message shows, thoughts are on
			// and no extinction runs; 1 to 3 weather thoughts are followed by one zen thought.
			m_nextThoughtTimer -= Time.unscaledDeltaTime;
			if (m_nextThoughtTimer < 0f) {
				if (m_weatherThoughtCount > 0) {
					Think(ThoughtType.Weather);
					--m_weatherThoughtCount;
				} else {
					Think(ThoughtType.Zen);
					m_weatherThoughtCount = Random.Range(1, 4);
				}
			}
		}

		// Once a fade finishes and text is typing, the plane tracks the text's bottom edge, with
		// 1.25 more for thoughts.
		if (!m_fadeLerp.done) {
			m_fadeLerp.Update();
			FadePlane.position = CoolStuff.Lerp(m_fadeStartPos, m_fadeEndPos, m_fadeLerp.value);
		} else if (Message.isTyping) {
			float targetY = Message.currentBounds.min.y;
			if (m_state == State.Thinking) targetY -= 1.25f;
			if (m_fadeEndPos.y != targetY) {
				MoveFadePlaneTo(targetY);
			}
		}

		if (m_state == State.Done) {
			// The period key forces a thought 0.05 s later and turns thoughts on.
			if (Input.GetKeyDown(".")) {
				m_nextThoughtTimer = 0.05f;
				SaveGame.ThinkingAllowed = true;
			}
		}
	}

	/// <summary>
	/// After 50 hours of play every thought is zen; if none is available, the timer restarts.
	/// </summary>
	void Think(ThoughtType type) {
		// force zen type after 50 hours
		if (SaveGame.TotalPlaytimeHours >= 50f) {
			type = ThoughtType.Zen;
		}
		string thought = Thoughts.HaveOne(type);
		if (thought != null) {
			m_fadePlaneRenderer.material = ThoughtsBackground;
			Message.text = WrapText(thought.ToUpper());
			m_state = State.Thinking;
			EventManager.instance.QueueEvent(beganEvent);
			EventManager.instance.QueueEvent(new HadAThought(type, Message.initialPause));
		} else {
			StartThoughtTimer();
		}
	}

	/// <summary>
	/// Hold times after typing; SavingGame is absent because SavingEnded sets its 0.5 s wait.
	/// </summary>
	void TypingComplete() {
		switch (m_state) {
		case State.Thanks:
			m_waitTimer = 1f;
			break;
		case State.Welcome:
			m_waitTimer = 3f;
			break;
		case State.Enjoy:
			m_waitTimer = 3f;
			break;
		case State.Survived:
			m_waitTimer = 3f;
			break;
		case State.Thinking:
			m_waitTimer = 5f;
			break;
		}
	}

	/// <summary>
	/// Called by Unity on focus changes and directly by this class to pass the last known focus on
	/// to MenuController.
	/// </summary>
	void OnApplicationFocus(bool focusStatus) {
		isFocused = focusStatus;
		if (focusStatus) {
			MenuController.ApplicationGainedFocus();
		} else {
			MenuController.ApplicationLostFocus();
		}
	}
}
