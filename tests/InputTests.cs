/*
 * Tests for the game's input layer. Each test starts the game through GameHost, resets input and
 * sets it to the first assigned input, then feeds simulated keys, a joystick, pointer events or
 * the mouse wheel. It advances EngineLoop and then checks the resulting action states, binding
 * texts or gestures. Set writes private serialized fields by reflection, so components built in
 * code carry the references their prefabs would have. The rebinding test saves settings, restarts
 * the program from the string GameHost.Start returned, and checks that the new key still drives
 * the action.
 */
using System.Collections.Generic;
using System.Reflection;
using pellavel.ui;
using Rewired;
using Rewired.Integration.UnityUI;
using rpg;
using rpg.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Touch = pellavel.ui.Touch;

namespace Tests
{
	public class InputTests
	{
		// The editor's part: the prefab "Core/RewiredEventSystem" (EventSystem + Rewired's input module + InputModule_Rewired),
		// which GameInput.Init instantiates; GameHost serves it before each start
		internal static void EventSystemPrefab()
		{
			// Kept inactive so the components added next do not run Awake or OnEnable on this
			// template object.
			var go = new GameObject("RewiredEventSystem");
			go.SetActive(false);
			go.AddComponent<EventSystem>();
			// The private _InputModule field of InputModule_Rewired is pointed at the Rewired
			// standalone module on the same object.
			Set(go.AddComponent<InputModule_Rewired>(), "_InputModule", go.AddComponent<RewiredStandaloneInputModule>());
			Resources.AddPrefab("Core/RewiredEventSystem", go);
		}

		static void Set(object target, string field, object value)
		{
			// GetField only finds a non-public instance field declared on the runtime type. A
			// renamed field gives null here and fails the test with a NullReferenceException.
			target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		static string StartWithInput()
		{
			// The returned string is what Controls_RebindingIsSavedAndLoadedBack later hands to
			// GameHost.StartProgram to restart.
			string data = GameHost.Start();
			GameInput.ResetInput(); // as a single game starts (App.StartGame)
			GameInput.SetInputToFirstAssigned();
			return data;
		}

		static void Press(KeyCode key, bool down = true)
		{
			// The key state changes first, then one frame runs, so the actions see the edge on
			// that frame.
			Input.SetKey(key, down);
			EngineLoop.Step();
		}

		[Fact]
		public void Controls_KeysDriveTheGameActions()
		{
			StartWithInput();
			IInputActions input = GameInput.GetPlayerInput(0);
			Assert.Same(GameInput.singlePlayerInput, input);
			Assert.Same(input, UI.input);

			// W and D are only held here. The Space press's frame picks up all three keys, so move
			// reads (1, 1): D gives +x and W gives +y.
			Input.SetKey(KeyCode.W, true);
			Input.SetKey(KeyCode.D, true);
			Press(KeyCode.Space);
			Assert.True(input.action.down);   // attack / interact
			Assert.Equal(new Vector2(1, 1), input.move.axes);
			// A second frame with Space still held: down lasts one frame, while pressed stays true
			// as long as the key is held.
			EngineLoop.Step();
			Assert.True(input.action.pressed);
			Assert.False(input.action.down);
			Press(KeyCode.Space, false);
			Assert.True(input.action.up);

			Press(KeyCode.Escape);
			Assert.True(input.pause.down);    // menu
			Assert.True(input.cancel.down);
			Press(KeyCode.I);
			Assert.True(input.inventory.down);
			// The first controller listed for an action is the one whose input drove it.
			Assert.Equal(InputType.Keyboard, input.inventory.GetInputControllers()[0].inputType);
		}

		[Fact]
		public void Controls_GamepadJoinsTheSinglePlayer()
		{
			StartWithInput();
			IInputActions input = GameInput.singlePlayerInput;
			Joystick pad = TestInput.ConnectJoystick();
			try
			{
				Assert.True(GameInput.isGamepadPresent);
				Assert.True(input.hasJoystick);
				TestInput.SetButton(pad, "A", true);
				TestInput.SetAxis(pad, "Left Stick X", -1f);
				EngineLoop.Step();
				Assert.True(input.action.down);
				Assert.Equal(-1f, input.move.axes.x);
				Assert.Equal(InputType.Joystick, input.action.GetInputControllers()[0].inputType);
			}
			finally
			{
				// Disconnecting in finally keeps a failed assertion from leaving the pad connected
				// for later tests that share the static input state.
				TestInput.DisconnectJoystick(pad);
			}
			Assert.False(input.hasJoystick);
		}

		// the options' row of a control, as its prefab is made
		static ControlSlot Slot(ControlType type)
		{
			var slot = new GameObject("ControlSlot").AddComponent<ControlSlot>();
			// ControlSlot.Init and UpdateSlot write binding names into these Text fields, so every
			// field must be filled before they run.
			foreach (string f in new[] { "_ControlName", "_TextControl1", "_TextControl2", "_TextControl3", "_ListenBindingText" })
				Set(slot, f, new GameObject(f).AddComponent<UnityEngine.UI.Text>());
			foreach (string f in new[] { "_ButtonControl1", "_ButtonControl2", "_ButtonControl3" })
				Set(slot, f, new GameObject(f).AddComponent<UnityEngine.UI.Button>());
			Set(slot, "_ListenWindow", new GameObject("Listen").AddComponent<RectTransform>());
			slot.Init(type);
			slot.UpdateSlot();
			return slot;
		}

		static string Text(ControlSlot slot, string field)
		{
			return ((UnityEngine.UI.Text)typeof(ControlSlot).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(slot)).text;
		}

		[Fact]
		public void Controls_RebindingIsSavedAndLoadedBack()
		{
			string data = StartWithInput();
			var slot = Slot(ControlType.Action);
			var listening = new List<bool>();
			// Each onListening call is recorded: true when listening starts and false when it
			// ends.
			slot.onListening = (on, window) => listening.Add(on);
			Assert.Equal("Space", Text(slot, "_TextControl1"));
			Assert.Equal("Left Mouse Button", Text(slot, "_TextControl2"));

			// The int selects the binding column by InputType. Keyboard is _TextControl1 here.
			slot.UI_ListenForBiniding((int)InputType.Keyboard);
			Assert.True(GameInput.IsListeningForBindings());
			Press(KeyCode.K);
			Press(KeyCode.K, false);
			// A few frames let the listener finish and the slot refresh its texts.
			EngineLoop.Run(3);
			Assert.Equal(new[] { true, false }, listening);
			Assert.Equal("K", Text(slot, "_TextControl1"));

			// the options window closes: settings are gathered and saved (PauseWindow.UI_OpenOptions's onClose)
			App.UpdateSettings();
			App.SaveSettings();

			// The loop is reset and the program started again from the saved data, so the binding
			// below can only come from the saved settings.
			EngineLoop.Reset();
			GameHost.StartProgram(data);
			EngineLoop.Step();
			GameInput.ResetInput();
			Press(KeyCode.K);
			Assert.True(GameInput.singlePlayerInput.action.down);
			Press(KeyCode.K, false);
			Press(KeyCode.Space);
			// Space no longer drives the action, because K replaced it in the first keyboard
			// column.
			Assert.False(GameInput.singlePlayerInput.action.pressed);

			// After defaults are restored, Space is released and pressed again to give a fresh
			// down edge.
			GameInput.ResetToDefaults();
			Press(KeyCode.Space, false);
			Press(KeyCode.Space);
			Assert.True(GameInput.singlePlayerInput.action.down);
		}

		[Fact]
		public void Rebinding_Rules()
		{
			StartWithInput();
			IInputActions input = GameInput.singlePlayerInput;
			Assert.False(Slot(ControlType.Map).control2.interactable); // the map is not for the mouse
			var action = Slot(ControlType.Action);
			var block = Slot(ControlType.Block);

			// a key of another game action moves over to the new one
			action.UI_ListenForBiniding((int)InputType.Keyboard);
			block.UI_ListenForBiniding((int)InputType.Keyboard); // one at a time
			Press(KeyCode.Q);
			Press(KeyCode.Q, false);
			EngineLoop.Run(3);
			Assert.Equal("Q", Text(action, "_TextControl1"));
			// Q belonged to Skill1 on the keyboard. After the move, Skill1 has no keyboard binding
			// name.
			Assert.True(string.IsNullOrEmpty(input.GetBindingName(ControlType.Skill1, InputType.Keyboard)));

			// a key of the menus (protected maps) is refused: still listening
			block.UI_ListenForBiniding((int)InputType.Keyboard);
			Press(KeyCode.Return);
			Press(KeyCode.Return, false);
			// Return is refused, so the slot keeps listening and the next key, Z, is the one
			// taken.
			Assert.True(GameInput.IsListeningForBindings());
			Press(KeyCode.Z);
			Press(KeyCode.Z, false);
			EngineLoop.Run(3);
			Assert.Equal("Z", Text(block, "_TextControl1"));
			Press(KeyCode.Return);
			Assert.True(input.submit.down); // the menu maps are back on
		}

		[Fact]
		public void ControllerDisconnected_WaitsForAPadAndHandsItOn()
		{
			StartWithInput();
			IInputActions input = GameInput.singlePlayerInput;
			Assert.False(input.hasJoystick);
			Assert.Same(input, ControllerDisconnectedWindow.GetControllerDisconnectedInputAction());
			Assert.False(ControllerDisconnectedWindow.IsAnyControllerDisconnected()); // the prompt is off in this build

			// the prompt as its prefab is made, opened for the keyboard player
			var go = new GameObject("GamepadLost");
			var window = go.AddComponent<ControllerDisconnectedWindow>();
			var dummy = new GameObject("Dummy").AddComponent<UnityEngine.UI.Button>();
			Set(window, "_DummyButton", dummy);
			int reconnected = 0;
			// The callback counts reconnections, which must stay at zero while no pad is
			// connected.
			window.Init(input, () => reconnected++);
			EngineLoop.Run(3);
			Assert.Equal(0, reconnected);

			// a pad is plugged in: the game gives it to the single player at once
			Joystick pad = TestInput.ConnectJoystick();
			try
			{
				EngineLoop.Run(4);
				Assert.Equal(1, reconnected);
				// A destroyed Unity object compares false, so this checks that the window closed
				// itself after handing the pad on.
				Assert.False(window);
			}
			finally
			{
				TestInput.DisconnectJoystick(pad);
			}
		}

		[Fact]
		public void Touch_TapsAndSwipes()
		{
			StartWithInput();
			var gestures = new Gestures(0.1f, 0.01f, 0.5f);
			var screen = new GameObject("Screen", typeof(RectTransform)).AddComponent<LocalTouchProvider>();
			screen.OnTouchEvent += (id, phase, pos, dt) => gestures.AddTouch(new Touch { id = id, phase = phase, pos = pos });
			// The local function builds pointer events for pointer 0 at the given screen position.
			PointerEventData At(float x, float y) => new PointerEventData(EventSystem.current) { position = new Vector2(x, y), pointerId = 0 };

			screen.OnPointerDown(At(100, 100));
			// A one-pixel move between down and up still counts as a tap.
			screen.OnPointerUp(At(101, 100));
			Assert.Equal(Gesture.Type.Tap, Assert.Single(gestures.gestures).type);

			gestures.ClearGestures();
			// The drag covers a fifth of the screen width to the right and 10 pixels up. The
			// gesture's x is its starting x, 100.
			float swipe = Screen.width * 0.2f;
			screen.OnPointerDown(At(100, 100));
			screen.OnDrag(At(100 + swipe, 110));
			screen.OnEndDrag(At(100 + swipe, 110));
			Gesture g = Assert.Single(gestures.gestures);
			Assert.Equal(Gesture.Type.Swipe_Right, g.type);
			Assert.Equal(100, g.x);

			// a press held too long is no tap
			gestures.ClearGestures();
			screen.OnPointerDown(At(100, 100));
			// Thirty frames pass between down and up, so the press is held too long to count as a
			// tap.
			EngineLoop.Run(30);
			screen.OnPointerUp(At(100, 100));
			Assert.Empty(gestures.gestures);
		}

		[Fact]
		public void Touch_MouseWheelIsAPinch()
		{
			StartWithInput();
			var gestures = new Gestures(0.5f, 0.01f, 0.5f);
			var mouse = new GlobalTouchProvider();
			mouse.OnTouchEvent += (id, phase, pos, dt) => gestures.AddTouch(new Touch { id = id, phase = phase, pos = pos });
			// The GlobalTouchProvider reads the wheel axis on ProcessTouches. A forward value of
			// 0.1 comes out as ZoomOut without setting onMultitouch.
			Input.SetAxis("Mouse ScrollWheel", 0.1f);
			mouse.ProcessTouches();
			Assert.Equal(Gesture.Type.ZoomOut, gestures.gestures[0].type); // the wheel forward draws the fingers together
			Assert.False(gestures.onMultitouch);

			Input.SetAxis("Mouse ScrollWheel", 0f);
			gestures.ClearGestures();
			// The button goes down and then up at the same position, each on its own frame and
			// each polled by ProcessTouches, which yields exactly one tap.
			Input.SetMousePosition(new Vector3(10, 10, 0));
			Input.SetMouseButton(0, true);
			EngineLoop.Step();
			mouse.ProcessTouches();
			Input.SetMouseButton(0, false);
			EngineLoop.Step();
			mouse.ProcessTouches();
			Assert.Equal(Gesture.Type.Tap, Assert.Single(gestures.gestures).type);
		}
	}
}
