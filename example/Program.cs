// The start of the game. On a device the engine is the host: it loads the scene that Main runs
// in and runs the player loop. Here this short program does that part and no more:
//   - builds the scene root: the camera, Main, the map background and the objects the game finds
//     by name, the art library, the UI root with UIManager and one child per screen class (named after its state,
//     the overlay first; a screen with a data file in Resources/ is built from it) and the map
//     viewers that a lookup cannot tell apart, and the cast root
//     with UIManagerCast and one child per cast screen class;
//   - runs the player loop, and reads input lines from standard input:
//       click <path>          presses the button (or toggle) at that path
//       type <path> <text>    types text into the input field at that path (or scrolls the
//                             number wheel there to that number, or drags the slider there to
//                             that value)
//       tap <path> [<link>]   a pointer press and release on that scene object (a territory),
//                             or on the link of that id in the text there
//       show <path>           prints the texts shown under that object, one "text <path>: <text>"
//                             line each, in the order of the scene
//       wait <seconds>        lets that much time pass (frames at the pace of the wall clock,
//                             as on a device: the game also times some waits by a real clock)
//       back                  presses the device's back key (down for one frame)
//       quit                  ends the program
//     Paths run from the UI root (e.g. "home/Buttons Over 13/btnSingle"); a path whose first
//     part is not under the UI root is looked up from the scene's root objects (e.g. the map:
//     "map_classic(Clone)/countries/Alaska"). Where several objects bear a part's name (a list's
//     pooled cards), the part is the first active one.
//   - prints "screen: <state>" whenever UIManager.current changes ("cast: <state>" for the cast
//     display), and "popup: <copy id>" when the overlay popup opens (or another replaces it).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
	public static int Main(string[] args)
	{
		Host host = new Host();
		host.BuildScene();

		BlockingCollection<string> lines = new BlockingCollection<string>();
		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.In.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		while (!host.quit)
		{
			string line;
			if (lines.TryTake(out line)) host.Execute(line);
			else if (lines.IsCompleted) host.Execute("quit");
			else host.Idle();
		}
		return 0;
	}
}

public class Host
{
	public Transform uiRoot;
	public bool quit;

	BaseScreen.eState? lastScreen;
	BaseScreenCast.eState? lastCast;
	string lastPopup;

	public void BuildScene()
	{
		// The scene's controls are the game's own hover-aware ones.
		EngineHost.ScenePlaceholder(typeof(Button), typeof(HoverButton));
		EngineHost.ScenePlaceholder(typeof(Toggle), typeof(HoverToggle));
		EngineHost.ScenePlaceholder(typeof(Slider), typeof(HoverSlider));
		EngineHost.ScenePlaceholder(typeof(InputField), typeof(HoverInputField));

		// As a scene loads: every object is made first, then all wake up together.
		List<GameObject> roots = new List<GameObject>();
		Func<string, GameObject> root = name => {
			GameObject go = new GameObject(name);
			go.SetActive(false);
			EngineHost.MarkScene(go);
			roots.Add(go);
			return go;
		};

		// The scene's art library: the Assets component's lists of art by name, from its data file.
		GameObject assets = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("scene_assets", typeof(GameObject)));
		assets.name = "Assets";

		root("Main Camera").AddComponent<Camera>();
		root("mapBackground");
		root("MaskSphere");
		root("Main").AddComponent<Main>();
		root("LocalNotificationManager").AddComponent<LocalNotificationManager>();
		root("PushNotificationManager").AddComponent<PushNotificationManager>();

		GameObject ui = root("UI");
		((RectTransform)ui.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
		ui.AddComponent<UIManager>();
		// The overlay comes first: the other screens' Init use its popup and tooltip (UIManager.Init
		// then puts it on top).
		AddScreens<BaseScreen>(ui.transform, s => s.state.ToString(), typeof(OverlayScreen));
		uiRoot = ui.transform;
		// Scene content of a kind that a lookup cannot tell: each map viewer holds its own viewer.
		ui.transform.Find("settingsMap/moduleMapViewer/Map").gameObject.AddComponent<MapViewerPack>();
		ui.transform.Find("multiplayerGames/moduleMapViewer/Map").gameObject.AddComponent<MapViewerPlayers>();
		ui.transform.Find("store/moduleMapViewer/Map").gameObject.AddComponent<MapViewerStore>();
		// The game screen's button that stands for the map is an object of its own (a lookup would put
		// it on the screen's root, and the whole screen would take the taps meant for the map).
		ui.transform.Find("game/Map Button").gameObject.AddComponent<HoverButtonGameMap>();
		// An avatar ring holds its animated avatar and, under a mask, its picture (a lookup would put
		// both on the ring itself, and the ring hides the picture's parent).
		foreach (string path in new string[] { "home/Profile Button/waistRing", "profile/scrollRect/scrollContent/sectionProfile/shouldersRing",
			"settingsPlayers/groupPlayers/player0/stateActive/headRing", "game/Status/player/headRing", "game/Players/scrollContent/player0/sideFront/headRing",
			"game/Attack Players/playerAttack/headRing", "game/Announcement/groupCharacter/waistRing", "gameEnd/waistRing",
			"gameEnd/moduleEndFriends/scrollContent/player0/shouldersRing" }) AvatarRing(ui.transform.Find(path));
		// The screens whose scene setting shows the token counter (the ones that start games, and home).
		foreach (string name in new string[] { "home", "settingsMap", "multiplayerGames" }) ui.transform.Find(name).GetComponent<BaseScreen>().showTokens = true;
		// The add-password tray is the change-password tray without the old password's field.
		Transform addPassword = ui.transform.Find("settings/moduleAddPassword/Container");
		foreach (string name in new string[] { "inputNewPass", "inputConfirmPass", "btnConfirm", "btnClose", "AutoSelect" }) addPassword.Find(name);
		EngineHost.MarkChildrenComplete(addPassword.gameObject);

		GameObject cast = root("UICast");
		cast.AddComponent<UIManagerCast>();
		AddScreens<BaseScreenCast>(cast.transform, s => s.state.ToString());
		// The cast screens' avatar rings, built as the phone's are.
		foreach (string path in new string[] { "settingsPlayers/group/player0/waistRing", "game/player0/active/waistRing", "game/player0/inactive/shouldersRing",
			"game/bkgGetReady/groupPlayers/ringPlayer0/shouldersRing", "game/bkgAnnouncement/playerPortrait/shouldersRing" }) AvatarRing(cast.transform.Find(path));

		foreach (GameObject go in roots) go.SetActive(true);
		Report();
	}

	static void AvatarRing(Transform ring)
	{
		ring.gameObject.AddComponent<AvatarRing>();
		new GameObject("avatar").AddComponent<CharacterAnimation>().transform.SetParent(ring);
		GameObject mask = new GameObject("mask");
		mask.transform.SetParent(ring);
		new GameObject("picture").AddComponent<RawImage>().transform.SetParent(mask.transform);
	}

	static void AddScreens<T>(Transform parent, Func<T, string> name, Type first = null) where T : Component
	{
		foreach (Type type in typeof(T).Assembly.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null).OrderBy(t => t != first).ThenBy(t => t.Name))
		{
			// A screen whose part of the scene holds what a lookup cannot make (a serialized list of
			// its objects) comes from its data file, Resources/scene_<class>.json.
			bool data = Resources.Load<TextAsset>("scene_" + type.Name) != null;
			GameObject go = data ? (GameObject)UnityEngine.Object.Instantiate(Resources.Load("scene_" + type.Name, typeof(GameObject))) : new GameObject(type.Name);
			go.transform.SetParent(parent);
			go.name = name((T)(data ? go.GetComponent(type) : Components.Add(go, type)));
		}
	}

	/// <summary>One frame at the pace of the wall clock, while nothing is asked of the host.</summary>
	public void Idle()
	{
		EngineHost.Step();
		Report();
		Thread.Sleep((int)(EngineHost.frameStep * 1000));
	}

	public void Execute(string line)
	{
		line = line.Trim();
		int space = line.IndexOf(' ');
		string verb = space < 0 ? line : line.Substring(0, space);
		string rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
		switch (verb)
		{
			case "": return;
			case "quit": EngineHost.Quit(); quit = true; return;
			case "wait": Wait(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); return;
			case "click": Click(rest); break;
			case "type": TypeText(rest); break;
			case "tap": Tap(rest); break;
			case "back": EngineHost.Back(); break;
			case "show": Show(rest); return;
			default: Console.WriteLine("unknown input: " + line); return;
		}
		EngineHost.Step();
		Report();
	}

	void Wait(float seconds)
	{
		float end = Time.unscaledTime + seconds;
		while (Time.unscaledTime < end - 1e-4f) Idle();
	}

	void Click(string path)
	{
		GameObject go = Find(path);
		if (go == null) return;
		PointerEventData click = new PointerEventData(EventSystem.current);
		Button button = Own<Button>(go);
		Toggle toggle = Own<Toggle>(go);
		if (button != null) button.OnPointerClick(click);
		else if (toggle != null) toggle.OnPointerClick(click);
		else Console.WriteLine("nothing to click at " + path);
	}

	void TypeText(string rest)
	{
		// The path may hold spaces: it is the longest start of the line that names an object.
		for (int cut = rest.Length; cut > 0; cut = rest.LastIndexOf(' ', cut - 1))
		{
			GameObject go = Find(rest.Substring(0, cut), false);
			string text = cut < rest.Length ? rest.Substring(cut + 1) : string.Empty;
			InputField field = go != null ? Own<InputField>(go) : null;
			NumberScroller wheel = go != null ? Own<NumberScroller>(go) : null;
			Slider slider = go != null ? Own<Slider>(go) : null;
			if (field != null)
			{
				field.text = text;
				field.onEndEdit.Invoke(text);
				return;
			}
			if (wheel != null)
			{
				// One flick of the wheel that moves it to the number (half a step more, so it lands).
				int steps = int.Parse(text) - wheel.SelectedValue;
				wheel.ControllerScroll(-(steps + 0.5f * Math.Sign(steps)) * wheel.itemSize / Time.deltaTime);
				return;
			}
			if (slider != null)
			{
				slider.value = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
				return;
			}
		}
		Console.WriteLine("no input field in: " + rest);
	}

	void Tap(string rest)
	{
		// As with type: the path is the longest start of the line that names an object.
		for (int cut = rest.Length; cut > 0; cut = rest.LastIndexOf(' ', cut - 1))
		{
			GameObject go = Find(rest.Substring(0, cut), false);
			if (go == null) continue;
			EngineHost.Tap(go, cut < rest.Length ? rest.Substring(cut + 1) : null);
			return;
		}
		Console.WriteLine("no object at " + rest);
	}

	void Show(string path)
	{
		GameObject go = Find(path);
		if (go == null) return;
		foreach (Graphic g in go.GetComponentsInChildren<Graphic>())
		{
			string text = g is TMPro.TextMeshProUGUI ? ((TMPro.TextMeshProUGUI)g).text : g is Text ? ((Text)g).text : null;
			if (string.IsNullOrEmpty(text)) continue;
			string at = string.Empty;
			for (Transform t = g.transform; t != go.transform; t = t.parent) at = "/" + t.name + at;
			Console.WriteLine("text " + path + at + ": " + text.Replace("\n", " | "));
		}
	}

	/// <summary>Walks the path by child names only, so a wrong path makes no placeholder.</summary>
	GameObject Find(string path, bool complain = true)
	{
		string[] parts = path.Split('/');
		Transform t = Child(uiRoot, parts[0]);
		if (t == null)
		{
			GameObject rootObject = GameObject.Find(parts[0]);
			t = rootObject != null ? rootObject.transform : null;
		}
		for (int i = 1; i < parts.Length && t != null; i++) t = Child(t, parts[i]);
		if (t == null && complain) Console.WriteLine("no object at " + path);
		return t != null ? t.gameObject : null;
	}

	/// <summary>The object's own component, without the placeholder that GetComponent would add.</summary>
	static T Own<T>(GameObject go) where T : Component
	{
		return go.GetComponentsInChildren<T>(true).FirstOrDefault(c => c.gameObject == go);
	}

	/// <summary>The first active child of that name, else the first of that name.</summary>
	static Transform Child(Transform parent, string name)
	{
		Transform first = null;
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name != name) continue;
			if (child.gameObject.activeSelf) return child;
			if (first == null) first = child;
		}
		return first;
	}

	void Report()
	{
		if (UIManager.current != null && UIManager.current.state != lastScreen)
		{
			lastScreen = UIManager.current.state;
			Console.WriteLine("screen: " + lastScreen);
		}
		if (UIManagerCast.current != null && UIManagerCast.current.state != lastCast)
		{
			lastCast = UIManagerCast.current.state;
			Console.WriteLine("cast: " + lastCast);
		}
		// A popup that opens, or that another one replaces while open.
		string popup = UIManager.overlay != null && UIManager.overlay.popup != null && UIManager.overlay.popup.isOpen ? UIManager.overlay.popup.CopyID : null;
		if (popup != null && popup != lastPopup) Console.WriteLine("popup: " + popup);
		lastPopup = popup;
	}
}
