// The start: does the engine's part. Builds the scene that the game's scripts look up, wires its
// buttons as the scene would, then reads the player's actions from standard input, one a line,
// and runs frames at 30 per second.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Lean;

// Keeps one Scene for the whole run and feeds it each non-blank input line, echoed after "> " and
// split on spaces, by its first word. Apart from show and png, each action runs frames through
// Engine.RunFrame, and each frame moves Time.time on by 1/30 s. Move and release act on the finger
// left by the last touch, so a touch has to come first. An unknown word prints the list of
// actions.
var scene = new Scene();
for (string line; (line = Console.ReadLine()) != null;) {
	string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	if (a.Length == 0) continue;
	Console.WriteLine("> " + line);
	// Numbers are read with the invariant culture, so 0.5 parses the same on any machine; a
	// missing or non-numeric argument throws and ends the run.
	float F(int i) => float.Parse(a[i], System.Globalization.CultureInfo.InvariantCulture);
	switch (a[0]) {
		case "click": scene.Click(a[1]); break;
		case "touch": scene.Touch(F(1), F(2)); break;
		case "move": scene.Move(F(1), F(2)); break;
		case "release": scene.Release(); break;
		case "tap": scene.Tap(F(1), F(2)); break;
		case "stir": scene.Stir(F(1)); break;
		case "wait": scene.Wait(F(1)); break;
		case "show": scene.Show(); break;
		case "png": File.WriteAllBytes(a[1], ((Texture2D)scene.Slimer.rend.material.mainTexture).EncodeToPNG()); break;
		default: Console.WriteLine("Actions: click NAME, touch X Y, move X Y, release, tap X Y, stir SECONDS, wait SECONDS, show, png FILE"); break;
	}
}

public class Scene {
	public readonly GameObject Canvas, SlimeObject;
	public readonly Slimer Slimer;
	public readonly GuessingGame Guess;
	public readonly MonsterSlime Monster;
	/// <summary>
	/// The finger of the last touch, which move and release work on; tap makes a finger of its own.
	/// </summary>
	LeanFinger finger;

	public Scene() {
		// Empties the object list, coroutines, prefs and fingers and sets Time.time to 0, so each
		// Scene starts from nothing.
		Engine.Reset();
		Canvas = new GameObject("Canvas", typeof(RectTransform));
		GameObject main = UI("MainUI", Canvas);
		GameObject guessPanel = UI("GuessPanel", Canvas);
		foreach (string name in new[] { "StirExamplePanel", "GuessColorStartPanel", "StirSlimePanel" }) UI(name, guessPanel);
		UI("ProgressSlider", guessPanel).AddComponent<Slider>();
		UI("GuessedColor", guessPanel).AddComponent<Image>();
		GameObject row = UI("GuessColors", guessPanel);
		row.GetComponent<RectTransform>().sizeDelta = new Vector2(900, 240);
		foreach (string name in new[] { "ColorButton1", "ColorButton2" }) {
			GameObject button = Button(name, row, null);
			UI("Color", button).AddComponent<Image>();
			UI("Text", button).AddComponent<Text>();
		}
		GameObject options = UI("GuessColorOptions", Canvas);
		string[] colors = { "Red", "Orange", "Yellow", "Green", "Cyan", "Blue", "Purple", "Pink" };
		float[] hues = { 0, 0.08f, 0.16f, 0.33f, 0.5f, 0.63f, 0.77f, 0.9f };
		for (int i = 0; i < colors.Length; i++) UI(colors[i], options).AddComponent<Image>().color = Color.HSVToRGB(hues[i], 0.8f, 1f);
		GameObject monsterPanel = UI("MonsterPanel", Canvas);
		new GameObject("MonsterEye").AddComponent<Renderer>();
		new GameObject("MonsterMouth").AddComponent<Animator>();
		new GameObject("MainCamera").AddComponent<Camera>().transform.localPosition = new Vector3(0, 0, -10);
		new GameObject("Light").AddComponent<Light>().type = LightType.Directional;

		SlimeObject = new GameObject("Slime");
		SlimeObject.AddComponent<Renderer>();
		SlimeObject.AddComponent<AudioSource>();
		// Bowl starts inactive; Slimer's Awake still finds it through FindDeepChild, which, unlike
		// GameObject.Find, also looks at inactive objects.
		Child("Bowl", SlimeObject).SetActive(false);
		Child("SlimeChildren", SlimeObject);
		// AddComponent runs Awake at once, so Canvas, MainUI, Bowl, SlimeChildren, the camera and
		// Light must already exist here; Start waits for the first frame.
		Slimer = SlimeObject.AddComponent<Slimer>();
		Guess = SlimeObject.AddComponent<GuessingGame>();
		Monster = SlimeObject.AddComponent<MonsterSlime>();
		// Each sound is a child of Slime with its clip loaded from Resources/Audio; with no file
		// of that name, the clip stays null.
		Monster.audioStretch = Sound("stretch");
		Monster.audioOuch = Sound("ouch");
		Monster.audioYawn = Sound("yawn");
		row.AddComponent<ResizeChildrenByHeight>();

		Button("GuessButton", main, Guess.Init);
		Button("MonsterButton", main, Monster.Init);
		Button("GuessCancelButton", guessPanel, Guess.OnGuessCancel);
		// Both done buttons share a name; Click finds the first active one in creation order,
		// which is the one under GuessCorrectPanel when both panels are active.
		Button("GuessDoneButton", UI("GuessCorrectPanel", guessPanel), Guess.OnGuessDone);
		Button("GuessDoneButton", UI("GuessWrongPanel", guessPanel), Guess.OnGuessDone);
		Button("MonsterCloseButton", monsterPanel, Monster.OnClose);
		// This frame runs every behaviour's Start, so Slimer loads the saved slime before the
		// first action.
		Engine.RunFrame();
	}

	public static GameObject Child(string name, GameObject parent, params Type[] components) {
		var obj = new GameObject(name, components);
		obj.transform.SetParent(parent.transform);
		return obj;
	}

	static GameObject UI(string name, GameObject parent) => Child(name, parent, typeof(RectTransform));

	static GameObject Button(string name, GameObject parent, UnityEngine.Events.UnityAction action) {
		Button button = UI(name, parent).AddComponent<Button>();
		if (action != null) button.onClick.AddListener(action);
		return button.gameObject;
	}

	AudioSource Sound(string clip) {
		AudioSource source = Child(clip, SlimeObject).AddComponent<AudioSource>();
		source.clip = Resources.Load<AudioClip>("Audio/" + clip);
		return source;
	}

	public void Frames(int count) {
		for (int i = 0; i < count; i++) Engine.RunFrame();
	}

	/// <summary>
	/// Seconds become frames at 30 a second, rounded: 0.5 gives 15 frames and 0.01 gives none.
	/// </summary>
	public void Wait(float seconds) => Frames(Mathf.RoundToInt(seconds * 30));

	public void Click(string name) {
		// Find only sees objects active up the whole parent chain, so a button under a hidden
		// panel, or one turned off, prints the notice; a frame runs either way.
		Button button = GameObject.Find(name)?.GetComponent<Button>();
		if (button == null || !button.interactable) Console.WriteLine("No button to click: " + name);
		else button.onClick.Invoke();
		Frames(1);
	}

	static LeanFinger Down(float x, float y) {
		var down = new LeanFinger { ScreenPosition = new Vector2(x, y), LastScreenPosition = new Vector2(x, y), StartScreenPosition = new Vector2(x, y) };
		LeanTouch.Fingers.Add(down);
		return down;
	}

	public void Touch(float x, float y) {
		finger = Down(x, y);
		Frames(1);
	}

	// The finger moves there in a third of a second.
	public void Move(float x, float y) {
		Vector2 from = finger.ScreenPosition;
		// Ten steps of a tenth each, one frame apiece: from (100, 100) to (200, 100) the finger
		// passes 110, 120 and so on up to 200.
		for (int i = 1; i <= 10; i++) Step(from + (new Vector2(x, y) - from) * (i / 10f));
	}

	void Step(Vector2 position) {
		finger.LastScreenPosition = finger.ScreenPosition;
		finger.ScreenPosition = position;
		Frames(1);
	}

	public void Release() {
		LeanTouch.Fingers.Remove(finger);
		Frames(1);
	}

	public void Tap(float x, float y) {
		// The tap finger is down with Tap set for exactly one frame and is removed without a
		// further frame.
		LeanFinger tap = Down(x, y);
		tap.Tap = true;
		Frames(1);
		LeanTouch.Fingers.Remove(tap);
	}

	// Circles on the slime, one a second.
	public void Stir(float seconds) {
		Touch(Screen.width / 2f + 150, Screen.height / 2f);
		for (int i = 1; i <= Mathf.RoundToInt(seconds * 30); i++) {
			// Each frame turns π/15, so 30 frames make one full circle: at 1080 by 1920, frame 15
			// is at (390, 960), and a whole number of seconds ends where it began.
			Step(new Vector2(Screen.width / 2f + 150 * Mathf.Cos(i * Mathf.PI / 15), Screen.height / 2f + 150 * Mathf.Sin(i * Mathf.PI / 15)));
		}
		Release();
	}

	public void Show() {
		Print(Canvas.transform, "");
		Console.WriteLine("Slime " + Slimer.rend.material.name + ": bounds " + Slimer.mesh.bounds);
		foreach (Transform child in Slimer.SlimeChildren.transform) Console.WriteLine("  " + child.name + " at " + child.localPosition);
	}

	static void Print(Transform t, string indent) {
		// An inactive object hides its whole subtree; a size shows only when nonzero, as for
		// GuessColors at 900 by 240.
		if (!t.gameObject.activeSelf) return;
		string line = indent + t.name;
		if (t is RectTransform rt && rt.sizeDelta.magnitude > 0) line += " size " + rt.sizeDelta;
		if (t.GetComponent<Text>() is Text text) line += " \"" + text.text + "\"";
		if (t.GetComponent<Image>() is Image image) line += " " + image.color;
		if (t.GetComponent<Slider>() is Slider slider) line += " value " + slider.value.ToString("F2");
		if (t.GetComponent<Button>() is Button button) line += button.interactable ? " [button]" : " [button, off]";
		Console.WriteLine(line);
		foreach (Transform child in t) Print(child, indent + "  ");
	}
}
