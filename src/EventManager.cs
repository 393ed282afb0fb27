using System;
using System.Collections.Generic;
using UnityEngine;

public interface IEvent {}

public class DelegateEventListener<T> where T : IEvent {
	EventManager m_manager;
	bool m_detached;
	internal Action<IEvent> call;

	internal DelegateEventListener(EventManager manager, Action<T> handler) {
		m_manager = manager;
		// A listener detached while an event is being delivered is not called after that.
		call = e => { if (!m_detached) handler((T)e); };
	}

	public void Detach() {
		m_detached = true;
		m_manager.Remove(typeof(T), call);
	}
}

/// <summary>
/// Delivers events to the listeners of their exact type: queued ones in order from the next
/// Update, triggered ones at once.
/// </summary>
public class EventManager : MonoBehaviour {
	public static EventManager instance { get; private set; }

	Dictionary<Type, List<Action<IEvent>>> m_listeners = new Dictionary<Type, List<Action<IEvent>>>();
	List<IEvent> m_queue = new List<IEvent>();

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		if (instance == this) instance = null;
	}

	public DelegateEventListener<T> AddListener<T>(Action<T> handler) where T : IEvent {
		var listener = new DelegateEventListener<T>(this, handler);
		List<Action<IEvent>> list;
		if (!m_listeners.TryGetValue(typeof(T), out list)) m_listeners[typeof(T)] = list = new List<Action<IEvent>>();
		list.Add(listener.call);
		return listener;
	}

	internal void Remove(Type type, Action<IEvent> call) {
		List<Action<IEvent>> list;
		if (m_listeners.TryGetValue(type, out list)) list.Remove(call);
	}

	public void QueueEvent(IEvent e) {
		m_queue.Add(e);
	}

	public void TriggerEvent(IEvent e) {
		List<Action<IEvent>> list;
		if (!m_listeners.TryGetValue(e.GetType(), out list)) return;
		// A copy, so listeners added or removed by a handler do not disturb this delivery.
		foreach (var call in list.ToArray()) call(e);
	}

	void Update() {
		// Events queued while these are delivered wait for the next frame.
		var queue = m_queue;
		m_queue = new List<IEvent>();
		foreach (var e in queue) TriggerEvent(e);
	}
}
