/*
 * Checks immediate and queued event delivery, listener detaching, the Lerper's easing, and the
 * BinaryWriter and BinaryReader extensions for engine types. NewScene gives the scene loader a
 * lambda that makes an EventManager on a new object, loads the scene so that lambda runs, resets
 * the time scale to 1 and returns that manager. EngineHost.Frame then steps frames by hand.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is global state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CoreTests {
	static EventManager NewScene() {
		EventManager events = null;
		EngineHost.sceneLoader = () => events = new GameObject("Events").AddComponent<EventManager>();
		EngineHost.LoadScene();
		Time.timeScale = 1;
		return events;
	}

	[Fact]
	public void QueuedEventsArriveNextFrameInOrderTriggeredAtOnce() {
		var events = NewScene();
		var got = new List<string>();
		events.AddListener<SavingBegan>(e => got.Add("began"));
		events.AddListener<SavingEnded>(e => got.Add("ended"));
		events.QueueEvent(new SavingEnded());
		events.QueueEvent(new SavingBegan());
		events.TriggerEvent(new SavingBegan());
		// TriggerEvent delivers at once, so only the triggered event is seen before a frame
		// passes.
		Assert.Equal(new[] { "began" }, got);
		EngineHost.Frame();
		// One frame delivers both queued events in queue order, Ended then Began, after the
		// triggered one.
		Assert.Equal(new[] { "began", "ended", "began" }, got);
		EngineHost.Frame();
		Assert.Equal(3, got.Count);
	}

	[Fact]
	public void DetachedListenerIsNoLongerCalledEvenDuringDelivery() {
		var events = NewScene();
		int first = 0, second = 0;
		DelegateEventListener<SavingBegan> a = null, b = null;
		// The first listener detaches the second in the middle of a delivery.
		a = events.AddListener<SavingBegan>(e => { first++; b.Detach(); });
		b = events.AddListener<SavingBegan>(e => second++);
		events.TriggerEvent(new SavingBegan());
		a.Detach();
		events.QueueEvent(new SavingBegan());
		EngineHost.Frame();
		// The first listener ran for the triggered event only, because it was detached before the
		// queued one arrived. The second never ran, although it was detached only after that
		// delivery had begun.
		Assert.Equal(1, first);
		Assert.Equal(0, second);
	}

	[Fact]
	public void LerperEasesFromStartToEndThenIsDone() {
		NewScene();
		var lerper = new Lerper(EasingType.ExpoEaseOut);
		Assert.True(lerper.done);
		Assert.Equal(0f, lerper.value);
		lerper.Begin(2, 4, 1);
		// Begin sets the value to the start at once; the lerp then runs from 2 to 4 over 1 second.
		Assert.Equal(2f, lerper.value);
		float last = 2, seconds = 0;
		for (int i = 0; i < 100 && !lerper.done; i++) {
			EngineHost.Frame();
			lerper.Update();
			seconds += Time.deltaTime;
			// Easing out, it is past 3.5 at half time.
			Assert.True(lerper.value >= last && (seconds < 0.5f || lerper.value > 3.5f));
			last = lerper.value;
		}
		Assert.Equal(4f, (float)lerper);
		// The lerper is done once 1 second of frame time has passed, at most one step late.
		Assert.InRange(seconds, 1f, 1f + Time.deltaTime);
		lerper.Update();
		Assert.Equal(4f, lerper.value);
		lerper.Begin(1, 3, 0);
		Assert.True(lerper.done);
		Assert.Equal(3f, lerper.value);
	}

	[Fact]
	public void ExtensionTypesRoundTrip() {
		var texture = new Texture2D(2, 3);
		texture.SetPixel(1, 2, new Color(0.1f, 0.2f, 0.3f, 0.4f));
		var lerper = new Lerper(EasingType.ExpoEaseIn);
		lerper.Begin(5, 10, 2);
		lerper.Update();
		var stream = new MemoryStream();
		var w = new BinaryWriter(stream);
		w.Write(new Vector2(1, 2));
		// Two floats take 8 bytes; the Vector3 adds 12 more, giving 20.
		Assert.Equal(8, stream.Length);
		w.Write(new Vector3(3, 4, 5));
		Assert.Equal(20, stream.Length);
		w.Write(new Quaternion(0, 1, 0, 0));
		w.Write(new[] { new Vector3(6, 7, 8) });
		w.Write((int[])null);
		w.Write(new[] { new Vector2(9, 10) });
		w.Write(new[] { Color.red });
		w.WriteTexture2D(texture);
		w.WriteTexture2D(null);
		w.WriteLerper(lerper);
		stream.Position = 0;
		var r = new BinaryReader(stream);
		Assert.Equal(new Vector2(1, 2), r.ReadVector2());
		Assert.Equal(new Vector3(3, 4, 5), r.ReadVector3());
		Assert.Equal(1f, r.ReadQuaternion().y);
		Assert.Equal(new[] { new Vector3(6, 7, 8) }, r.ReadVector3Array());
		Assert.Null(r.ReadIntArray());
		Assert.Equal(new[] { new Vector2(9, 10) }, r.ReadVector2Array());
		Assert.Equal(new[] { Color.red }, r.ReadColorArray());
		var back = r.ReadTexture2D(new Vector2(2, 3));
		Assert.Equal(3, back.height);
		Assert.Equal(texture.GetPixels(), back.GetPixels());
		Assert.Null(r.ReadTexture2D(Vector2.zero));
		var lerperBack = r.ReadLerper();
		// Every write was read back, so the reader stops exactly at the end of the stream.
		Assert.Equal(stream.Length, stream.Position);
		Assert.Equal(lerper.value, lerperBack.value);
		lerper.Update();
		lerperBack.Update();
		// The restored lerper keeps its progress: one more update gives both the same value.
		Assert.Equal(lerper.value, lerperBack.value);
	}
}
