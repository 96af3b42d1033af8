/*
 * Tests for the game's core services: the event bus, client event queues, saved variables, ID
 * generators, version comparison, byte streams, aliases, asset reading, math helpers, load
 * balancing, timed actions and the object pool. Each test first calls GameHost.Start. The tests
 * that subscribe to GameEvents clear it first, because its calls are static and its subscriptions
 * and queued events would otherwise carry over from earlier tests. Tests of saved state round-trip
 * it through Serializer and assert on the copy, so they check both the setters and what
 * serializing keeps.
 */
using System.Collections.Generic;
using System.Reflection;
using pellavel.math;
using rpg;
using rpg.game;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
	public class CoreTests
	{
		/// <summary>
		/// Receiver for subscriptions: each handler gets it back as me and appends a tag, so got
		/// records which handlers ran and in what order.
		/// </summary>
		class Listener
		{
			public List<string> got = new List<string>();
		}

		[Fact]
		public void GameEvents_SubscribeRaiseUnsubscribe()
		{
			GameHost.Start();
			GameEvents.Clear();
			var a = new Listener();
			var b = new Listener();
			// a listens by event type and records the int payload; b listens by receiver name and
			// records the type, so the A2A_Hit with 5 sent to hero reaches both, giving a5 and
			// bA2A_Hit.
			GameEvents.SubscribeForEvent<Listener>(QHEventType.A2A_Hit, a, (me, e) => me.got.Add("a" + e.asInt));
			GameEvents.SubscribeForReceiver<Listener>("hero", b, (me, e) => me.got.Add("b" + e.eventType));
			GameEvents.SendEvent("hero", QHEventType.A2A_Hit, 5);
			// Both the receiver and the type differ, so this event must reach neither listener.
			GameEvents.SendEvent("other", QHEventType.A2A_Die);
			// Delivery happens in this call, so the checks come after it.
			GameEvents.SendAllEvents();
			Assert.Equal(new[] { "a5" }, a.got);
			Assert.Equal(new[] { "bA2A_Hit" }, b.got);

			// UnsubscribeEvent drops a's subscription for this one type and Unsubscribe drops all
			// of b's, so the event with 6 reaches neither and each list keeps its single entry.
			GameEvents.UnsubscribeEvent(QHEventType.A2A_Hit, a);
			GameEvents.Unsubscribe(b);
			GameEvents.SendEvent("hero", QHEventType.A2A_Hit, 6);
			GameEvents.SendAllEvents();
			Assert.Single(a.got);
			Assert.Single(b.got);
		}

		[Fact]
		public void GameEvents_RulesOfTheBus()
		{
			GameHost.Start();
			GameEvents.Clear();
			var a = new Listener();
			var c = new Listener();
			GameEvents.SendEvent("x", QHEventType.Invalid, 1); // invalid type: dropped
			// a handler that throws does not stop the others; a second subscription of the same receiver is refused
			GameEvents.SubscribeForEvent<Listener>(QHEventType.A2A_Dig, c, (me, e) => { throw new System.Exception("boom"); });
			GameEvents.SubscribeForEvent<Listener>(QHEventType.A2A_Dig, a, (me, e) => me.got.Add("dig"));
			// Being a's second subscription to A2A_Dig, this is the refused one: the expected list
			// has dig and never twice.
			GameEvents.SubscribeForEvent<Listener>(QHEventType.A2A_Dig, a, (me, e) => me.got.Add("twice"));
			// an event raised while sending waits for the next pass
			GameEvents.SubscribeForEvent<Listener>(QHEventType.A2A_Die, a, (me, e) => GameEvents.SendEvent(null, QHEventType.A2A_Dig));
			GameEvents.SendEvent(null, QHEventType.A2A_Die);
			GameEvents.SendAllEvents();
			// Trace: the first pass delivers A2A_Die, whose handler only sends A2A_Dig, so got is
			// still empty; the second pass delivers A2A_Dig to c, which throws, and to a, which
			// records dig.
			Assert.Empty(a.got);
			GameEvents.SendAllEvents();
			Assert.Equal(new[] { "dig" }, a.got);
			// Keeps c alive to the end of the test, so it is still a live receiver when its
			// throwing handler is due.
			System.GC.KeepAlive(c);
		}

		[Fact]
		public void GameEvents_SerializeEvent()
		{
			GameHost.Start();
			var p = new EventParams();
			p.Set("damage", 12);
			var e = new GameEvents.Event("hero", QHEventType.A2A_Hit, p);
			// Typed reads: a present key gives its value, a missing key the given default, and a
			// key of another type makes the out form return false.
			Assert.Equal(12, e.Get("damage", 0));
			Assert.Equal("none", e.Get("missing", "none"));
			Assert.False(e.Get<string>("damage", out _));

			// Serialized with its type name and read back as object, then cast; the receiver, the
			// type and the int payload 7 must all survive.
			string json = Serializer.Serialize_WithTypeName(new GameEvents.Event("hero", QHEventType.A2A_Hit, 7));
			var back = Serializer.Deserialize<object>(json) as GameEvents.Event;
			Assert.Equal("hero", back.receiver);
			Assert.Equal(QHEventType.A2A_Hit, back.eventType);
			Assert.Equal(7, back.asInt);
			// As<T> turns the int payload into the enum; the test expects 2 to be
			// MoneyData.Type.Wood.
			Assert.Equal(MoneyData.Type.Wood, new GameEvents.Event(null, QHEventType.A2A_Die, 2).As<MoneyData.Type>());
		}

		[Fact]
		public void ClientEvents_QueueForSubscribers()
		{
			GameHost.Start();
			ClientEvents.ClearEvents();
			ClientEvents.SendEvent("notification", "one"); // queued until a pop hands it to the subscribers of that time
			ClientEvents.Subscribe("ui", "notification");
			ClientEvents.SendEvent("notification", "two");
			var got = new List<object>();
			// The string one was sent before ui subscribed and still reaches it, since no pop had
			// run in between.
			ClientEvents.PopEvents("ui", "notification", d => got.Add(d));
			Assert.Equal(new object[] { "one", "two" }, got);
			ClientEvents.Subscribe("late", "notification");
			// The pop above emptied ui's share, so this adds nothing, and late, subscribing after
			// both events were handed out, gets nothing either: got stays at 2.
			ClientEvents.PopEvents("ui", "notification", d => got.Add(d));
			ClientEvents.PopEvents("late", "notification", d => got.Add(d));
			Assert.Equal(2, got.Count);
		}

		[Fact]
		public void GameVariables_LevelsAndQuestVariables()
		{
			GameHost.Start();
			var gv = new GameVariables();
			gv.OpenLevel("level_forest");
			gv.SetLevelFoundSecrets("level_forest", 2);
			gv.OpenLevel("level_forest"); // already open: secrets kept
			gv.CompleteLevel("level_forest");
			gv.SetGlobalQuestVariable("met_king", "true");
			gv.GetLevelVariables("level_forest").SetVariable_Float("time", 1.5f);

			// Every value set above is checked on a serialized copy, so the test covers what
			// GameVariables keeps through saving.
			var back = Serializer.Deserialize<GameVariables>(Serializer.Serialize(gv));
			Assert.True(back.IsLevelOpen("level_forest"));
			Assert.True(back.IsLevelCompleted("level_forest"));
			Assert.Equal(2, back.GetLevelFoundSecrets("level_forest"));
			Assert.True(back.GetGlobalQuestVariable_Bool("met_king"));
			Assert.Equal(1.5f, back.GetLevelVariables("level_forest").GetVariable_Float("time"));
			// Unknown levels and the empty name read as not open and with no secrets, without
			// throwing.
			Assert.False(back.IsLevelOpen("level_cave"));
			Assert.False(back.HasLevelFoundSecrets("level_cave"));
			Assert.False(back.IsLevelOpen(""));
		}

		[Fact]
		public void Variables_TypedValuesAndDefaults()
		{
			GameHost.Start();
			var v = new Variables();
			v.SetVariable("mode", MoneyData.Type.Stone);
			v.SetVariable_Int("n", 3);
			v.SetVariable_String("s", "x");
			var back = Serializer.Deserialize<Variables>(Serializer.Serialize(v));
			// An enum stored through the generic setter must come back as the same enum after the
			// round trip.
			Assert.Equal(MoneyData.Type.Stone, back.GetVariable("mode", MoneyData.Type.None));
			Assert.Equal(3, back.GetVariable_Int("n"));
			Assert.Equal(9, back.GetVariable_Int("s", 9)); // wrong type: the default
			Assert.Equal(4, back.GetVariable_Int("none", 4));
			back.SetVariable_String("", "y"); // invalid name: ignored
			Assert.False(back.IsExist(""));
			back.DeleteVariable("n");
			Assert.False(back.IsExist("n"));
			// Clear must leave empty true even after the delete above.
			back.Clear();
			Assert.True(back.empty);
		}

		[Fact]
		public void IDs_UniqueAndInstance()
		{
			GameHost.Start();
			string id = UniqueIDGenerator.GenerateID();
			// The test requires 20 characters with no / or +, and a different ID on each call.
			Assert.Equal(20, id.Length);
			Assert.DoesNotContain("/", id);
			Assert.DoesNotContain("+", id);
			Assert.NotEqual(id, UniqueIDGenerator.GenerateID());

			var gen = new InstanceIDGenerator();
			Assert.Equal("1", gen.GenerateInstanceID());
			Assert.Equal("2", gen.GenerateInstanceID());
			// Instance IDs count up from 1 as strings, and the counter is saved, so the copy goes
			// on at 3 instead of restarting.
			var back = Serializer.Deserialize<InstanceIDGenerator>(Serializer.Serialize(gen));
			Assert.Equal("3", back.GenerateInstanceID());
		}

		[Fact]
		public void GameVersion_Compare()
		{
			GameHost.Start();
			Assert.Equal(new GameVersion(Application.version), App.gameVersion);
			var v = new GameVersion("1.0.8.123");
			Assert.Equal("1.0.8", v.gameVersion);
			Assert.True(new GameVersion("0.9.95") < v);
			// Parts compare as numbers, not text: 1.0.15 is above 1.0.8 though 15 sorts before 8
			// as text, and 1.1 is above 1.0.99.
			Assert.True(new GameVersion("1.0.15") > v);
			Assert.True(new GameVersion("1.1") > new GameVersion("1.0.99"));
			Assert.Equal(new GameVersion("1.0.8"), v);
			// Parts that are not numbers count as zeros, so x.y equals 0.0.0; comparing with null
			// gives false instead of throwing.
			Assert.True(new GameVersion("x.y") == new GameVersion("0.0.0"));
			Assert.False(v == null);
		}

		[Fact]
		public void GameVersion_NetCompatibility()
		{
			GameHost.Start();
			var v108 = new GameVersion("1.0.8");
			// 1.0.8 is expected to pair with 1.0.14 but with neither the older 1.0.6 nor the newer
			// 1.0.15, so compatibility is not just a matter of older or newer; 1.0.16 pairs with
			// 1.2.0.
			Assert.True(v108.IsNetCompatible(new GameVersion("1.0.14")));
			Assert.False(v108.IsNetCompatible(new GameVersion("1.0.6")));
			Assert.False(v108.IsNetCompatible(new GameVersion("1.0.15")));
			Assert.True(new GameVersion("1.0.16").IsNetCompatible(new GameVersion("1.2.0")));
			Assert.True(new GameVersion("1.0.6").IsNetCompatible(new GameVersion("1.0.6.1"))); // same version
			Assert.False(new GameVersion("1.0.6").IsNetCompatible(v108)); // older than every known version
			Assert.False(v108.IsNetCompatible(null));
		}

		[Fact]
		public void ByteStream_WriteReadValues()
		{
			GameHost.Start();
			// One value of each kind is written, including a non-Latin string and a null string;
			// reads must follow the same order, since each read asks for one type.
			var buf = new ByteStreamBuffer(256);
			buf.WriteByte(7);
			buf.WriteBool(true);
			buf.WriteInt(-123456);
			buf.WriteFloat(2.5f);
			buf.WriteString("sword");
			buf.WriteString("меч");
			buf.WriteString(null);
			buf.WriteIntArray(new[] { 1, -2 });
			buf.WriteObject(MoneyData.Type.Wood);
			buf.WritePosition(new Position(1, 2, 3));
			int size = buf.dataSize;

			// CloneData copies the written bytes into a new buffer, so reading starts at the
			// beginning; after the last read end must be true and the size must match what was
			// written.
			var read = new ByteStreamBuffer(buf.CloneData());
			Assert.Equal(7, read.ReadByte());
			Assert.True(read.ReadBool());
			Assert.Equal(-123456, read.ReadInt());
			Assert.Equal(2.5f, read.ReadFloat());
			Assert.Equal("sword", read.ReadString());
			Assert.Equal("меч", read.ReadString());
			Assert.Null(read.ReadString());
			Assert.Equal(new[] { 1, -2 }, read.ReadIntArray());
			// The enum written as an object reads back as its int, 2.
			Assert.Equal(2, read.ReadObject());
			Assert.Equal(new Position(1, 2, 3), read.ReadPosition());
			Assert.True(read.end);
			Assert.Equal(size, read.dataSize);
		}

		[Fact]
		public void ByteStream_Errors()
		{
			GameHost.Start();
			var buf = new ByteStreamBuffer(5);
			buf.WriteInt(1);
			// With capacity 5, one int already leaves no room for a byte.
			Assert.ThrowsAny<System.Exception>(() => buf.WriteByte(1)); // full
			// Reset empties the buffer, so the next case fails for the object's type, not for lack
			// of space.
			buf.Reset();
			Assert.ThrowsAny<System.Exception>(() => buf.WriteObject(new object())); // no such type
			var w = new ByteStreamBuffer(8);
			w.WriteBool(true);
			Assert.ThrowsAny<System.Exception>(() => new ByteStreamBuffer(w.CloneData()).ReadInt()); // wrong type
			Assert.ThrowsAny<System.Exception>(() => new ByteStreamBuffer(new byte[0]).ReadByte()); // end of data
		}

		[Fact]
		public void Aliases_AliasedIDs()
		{
			GameHost.Start();
			var aliases = Serializer.Deserialize<Aliases>("{\"aliases\":{\"sword\":\"weapon_sword\"}}");
			var buf = new ByteStreamBuffer(64);
			buf.WriteString("sword");
			buf.WriteString("item_torch");
			var read = new ByteStreamBuffer(buf.CloneData());
			// An aliased name gives its target, an unknown name comes back unchanged, and the
			// empty name gives null.
			Assert.Equal("weapon_sword", aliases.GetID(read.ReadString()));
			Assert.Equal("item_torch", aliases.GetID(read.ReadString()));
			Assert.Null(aliases.GetID(""));
		}

		[Fact]
		public void AssetDataReader_ReadsResources()
		{
			GameHost.Start();
			var reader = new AssetDataReader("Core");
			Assert.True(reader.Exist("Experience"));
			Assert.False(reader.Exist("NoSuchTable"));
			// A missing table gives false and null, not an exception; Load<string> gives the text,
			// Load without a type something non-empty, and int throws NotSupportedException.
			Assert.Null(reader.LoadString("NoSuchTable"));
			Assert.Contains("exp_quest_small", reader.Load<string>("Experience"));
			Assert.NotEmpty(reader.Load("Experience"));
			Assert.Throws<System.NotSupportedException>(() => reader.Load<int>("Experience"));
			// The second constructor takes a path function; here it prefixes Core/ to an empty
			// root, so Spawns must be found under the same folder.
			Assert.True(new AssetDataReader("", p => "Core/" + p).Exist("Spawns"));
		}

		[Fact]
		public void MathHelpers_LerpRandomBits()
		{
			GameHost.Start();
			var lerp = new LerpFloat();
			lerp.Reset(0f, 10f, 1f);
			lerp.Update(0.25f);
			// Reset goes from 0 to 10 over 1 second, so after 0.25 s the value is 2.5; the next
			// full second runs past the end, which leaves 10 and sets onEnd.
			Assert.Equal(2.5f, lerp.value, 4);
			Assert.False(lerp.onEnd);
			lerp.Update(1f);
			Assert.Equal(10f, lerp.value);
			Assert.True(lerp.onEnd);
			lerp.ResetSpeed(10f, 0f, 5f); // 2 seconds
			lerp.Update(1f);
			// ResetSpeed takes a speed: from 10 to 0 at 5 per second, so after 1 second the value
			// is 5.
			Assert.Equal(5f, lerp.value, 4);
			lerp.SetTo(7f, 0f);
			Assert.Equal(7f, lerp.value);

			var lv = new LerpVector3();
			lv.Reset(Vector3.zero, new Vector3(4, 0, 0), 2f);
			lv.Update(1f);
			// From 0 to 4 over 2 seconds is halfway after 1 second, so x is 2.
			Assert.Equal(2f, lv.value.x, 4);

			// Indices come out in rising order: 1 is bit 0, 4 is bit 2 and int.MinValue is bit 31,
			// the sign bit.
			Assert.Equal(new[] { 0, 2, 31 }, Bits.GetBitIndices(1 | 4 | int.MinValue));
			// Repeat wraps a negative into 0..4: -3 plus 5 gives 2; Clamp caps 9 at 5.
			Assert.Equal(2, (-3).Repeat(5));
			Assert.Equal(5, 9.Clamp(0, 5));
			for (int i = 0; i < 50; i++)
			{
				// The upper bound of Next is excluded, so over 50 draws only 2 and 3 may come out,
				// and NextSym(1.5) stays within -1.5 to 1.5.
				int n = pellavel.math.Random.Default.Next(2, 4);
				Assert.InRange(n, 2, 3);
				Assert.InRange(pellavel.math.Random.Default.NextSym(1.5f), -1.5f, 1.5f);
			}
			// Probability 0 never passes and 1 always does.
			Assert.False(pellavel.math.Random.Default.NextProbability(0f));
			Assert.True(pellavel.math.Random.Default.NextProbability(1f));
		}

		[Fact]
		public void LoadBalancing_AlternatesFrames()
		{
			GameHost.Start();
			var inst = LoadBalancing.enemySetDestination.CreateInstance();
			bool first = inst.needRunThisFrame;
			EngineLoop.Run(1);
			bool second = inst.needRunThisFrame;
			// needRunThisFrame flips with each engine frame, so after two frames it is back to the
			// first value.
			Assert.NotEqual(first, second);
			EngineLoop.Run(1);
			Assert.Equal(first, inst.needRunThisFrame);
			inst.ForceRunThisFrame();
			Assert.True(inst.needRunThisFrame);
			// The force is used up by the first read: the next read in the same frame gives first
			// again.
			Assert.Equal(first, inst.needRunThisFrame); // forced once only
		}

		[Fact]
		public void TimedActions_FireOnceAfterDelay()
		{
			GameHost.Start();
			var go = new GameObject("timed");
			var timed = go.AddComponent<TimedActions>();
			timed.SetDelay(0.1f);
			int fired = 0;
			// _Actions is private, so the test reaches the UnityEvent by reflection to count how
			// often it fires; renaming the field breaks this test.
			var ev = (UnityEvent)typeof(TimedActions).GetField("_Actions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(timed);
			ev.AddListener(() => fired++);
			EngineLoop.Run(2);
			Assert.Equal(0, fired);
			EngineLoop.Run(4);
			// The test expects 2 frames to fall short of the 0.1 s delay and 6 to pass it; after
			// that the actions must not run again.
			Assert.Equal(1, fired);
			EngineLoop.Run(4);
			Assert.Equal(1, fired);
		}

		[Fact]
		public void ObjectsPool_ReusesObjects()
		{
			GameHost.Start();
			int created = 0;
			var pool = new ObjectsPool<Transform>("bullets", 1, () => { created++; return new GameObject("b").transform; });
			var a = pool.GetObject();
			var b = pool.GetObject();
			// The factory counts creations: two gets with nothing recycled must create two
			// objects.
			Assert.Equal(2, created);
			// Objects come out of the pool inactive, and the caller activates them.
			Assert.False(a.gameObject.activeSelf);
			a.gameObject.SetActive(true);
			pool.RecycleObject(a);
			Assert.False(a.gameObject.activeSelf);
			// Recycling deactivates the object, and the next get returns that same one instead of
			// creating another.
			Assert.Same(a, pool.GetObject());
			pool.RecycleAll();
			pool.GetObject();
			pool.GetObject();
			// RecycleAll takes back both objects still out, a and b, so two more gets reuse them
			// and created stays at 2.
			Assert.Equal(2, created);
			// a's grandparent is the root named @Pools.
			Assert.Equal("@Pools", a.parent.parent.name);
		}
	}
}
