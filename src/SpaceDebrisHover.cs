/// <summary>
/// Runs the hover interaction for one debris piece at a time. Uproot shakes the piece in place for
/// 1.5 s, then it is lifted over 0.5 s to a point 300 units outward from a spot below it and turned
/// to face away from that spot. After that, mouse motion slides it within a 180-unit box around the
/// point. Release acts by stage: shaking snaps the piece back, lifting defers until the lift ends,
/// and positioning launches it through EndHover. Hover begin and end events are queued around these
/// steps.
/// </summary>
public class SpaceDebrisHoverBegan : IEvent {
	public SpaceDebris debris { get; private set; }
	public SpaceDebrisHoverBegan(SpaceDebris sd) { debris = sd; }
}

public class SpaceDebrisHoverEnded : IEvent {
	public SpaceDebris debris { get; private set; }
	public SpaceDebrisHoverEnded(SpaceDebris sd) { debris = sd; }
}

public class SpaceDebrisHover : UnityEngine.MonoBehaviour {
	/// <summary>
	/// True from Uproot until Release clears m_debris, including while shaking.
	/// </summary>
	public bool isHovering { get { return m_debris != null; } }

	private SpaceDebris m_debris;
	private State m_state = State.Done;
	private Lerper m_shakeLerp = new Lerper(EasingType.ExpoEaseIn);
	private Lerper m_posLerp = new Lerper(EasingType.ExpoEaseOut);

	private UnityEngine.Quaternion m_initialRotation;
	private UnityEngine.Vector3 m_initialPosition;

	private UnityEngine.Quaternion m_targetRotation;
	private UnityEngine.Vector3 m_targetPosition;

	private UnityEngine.Bounds m_positionLimits;

	/// <summary>
	/// Set when Release arrives mid-lift, so Update releases the piece once the lift ends.
	/// </summary>
	private bool m_bDropAfterLerp;

	private enum State {
		Shaking,
		Lerping,
		Positioning,
		Done
	}

	/// <summary>
	/// The local position is kept so the shake, and a release during it, can return the piece
	/// there.
	/// </summary>
	public void Uproot(SpaceDebris debris) {
		m_debris = debris;
		m_state = State.Shaking;
		m_shakeLerp.Begin(0, 1, 1.5f);
		m_initialPosition = m_debris.localPosition;
		m_bDropAfterLerp = false;
		EventManager.instance.QueueEvent(new SpaceDebrisHoverBegan(debris));
	}

	public void Release(SpaceDebris sd) {
		if (m_debris == sd) {
			switch (m_state)
			{
			case State.Positioning:
				m_debris.EndHover();
				m_debris = null;
				break;
			case State.Shaking:
				m_debris.localPosition = m_initialPosition;
				m_debris = null;
				break;
			case State.Lerping: // Completed from Update()
				m_bDropAfterLerp = true;
				break;
			}
			// In the Lerping case m_debris is kept, so no end event fires until Update calls
			// Release again from Positioning.
			if (m_debris == null) {
				m_state = State.Done;
				EventManager.instance.QueueEvent(new SpaceDebrisHoverEnded(sd));
			}
		}
	}

	private void Update() {
		m_shakeLerp.Update();
		m_posLerp.Update();

		switch (m_state)
		{
		case State.Shaking:
			var shakeAmt = 25f;
			if (m_debris.transform.parent) {
				// Dividing by the piece's world scale keeps the world-space shake near 25; with
				// scale 5 the local offset is 5.
				shakeAmt /= m_debris.transform.lossyScale.x; // Scale with tile size.
			}
			m_debris.localPosition = m_initialPosition + UnityEngine.Random.onUnitSphere * shakeAmt * m_shakeLerp.value;
			if (m_shakeLerp.done) {
				m_debris.localPosition = m_initialPosition;

				// Switches to world space, since BeginHover unparents the piece.
				m_initialPosition = m_debris.position;
				m_initialRotation = m_debris.transform.rotation;

				// vfar sits on the world y axis 100 below; from (300,50,0), forward is
				// (300,100,0)/316.2 ≈ (0.95,0.32,0) and the target is about (585,145,0).
				var vfar = new UnityEngine.Vector3(0, m_initialPosition.y - 100f, 0);
				var forward = m_initialPosition - vfar;
				forward.Normalize();
				m_targetRotation = UnityEngine.Quaternion.LookRotation(forward);
				m_targetPosition = m_initialPosition + forward * 300f;

				// Called after the world pose is captured, because it unparents the piece.
				m_debris.BeginHover();
				m_posLerp.Begin(0, 1, 0.5f);
				m_state = State.Lerping;
			}
			break;

		case State.Lerping:
			m_debris.position = CoolStuff.Lerp(m_initialPosition, m_targetPosition, m_posLerp.value);
			m_debris.transform.rotation = UnityEngine.Quaternion.Slerp(m_initialRotation, m_targetRotation, m_posLerp.value);
			if (m_posLerp.done) {
				m_state = State.Positioning;
				if (m_bDropAfterLerp) {
					Release(m_debris);
				} else {
					// Axis-aligned box holding the target and points 180 away along the piece's
					// left, right, up and down axes.
					m_positionLimits = new UnityEngine.Bounds(m_targetPosition, UnityEngine.Vector3.zero);
					m_positionLimits.Encapsulate(m_targetPosition + m_debris.transform.TransformDirection(UnityEngine.Vector3.left) * 180f);
					m_positionLimits.Encapsulate(m_targetPosition + m_debris.transform.TransformDirection(UnityEngine.Vector3.right) * 180f);
					m_positionLimits.Encapsulate(m_targetPosition + m_debris.transform.TransformDirection(UnityEngine.Vector3.up) * 180f);
					m_positionLimits.Encapsulate(m_targetPosition + m_debris.transform.TransformDirection(UnityEngine.Vector3.down) * 180f);
				}
			}
			break;
		
		case State.Positioning:
			// Mouse axes move the piece in its own local frame, 0.1 per axis unit, and the result
			// is limited to the box with CoolStuff.Constrain.
			var offset = UnityEngine.Vector3.left * UnityEngine.Input.GetAxis("Mouse X") * 0.1f + UnityEngine.Vector3.up * UnityEngine.Input.GetAxis("Mouse Y") * 0.1f;
			var nextTargetPosition = m_debris.transform.TransformPoint(offset);
			m_debris.position = CoolStuff.Constrain(m_positionLimits, nextTargetPosition);
			break;
		}
	}
}
