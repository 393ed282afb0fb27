using UnityEngine;

// The pause menu and its buttons, the menu camera, and the on-screen message with its fade plane.
// They sit high above the mountain, in front of the menu camera.
public static partial class Scene {
	const float ui = 1000;

	static T Button<T>(string name, Transform parent, float x, float y) where T : Button {
		var g = New(name, parent, new Vector3(x, y, 0));
		g.AddComponent<MeshRenderer>().sharedMaterial = Mat("Button", Color.white);
		New("Text", g.transform).AddComponent<DynamicText>();
		return g.AddComponent<T>();
	}

	static void Menu() {
		var cameraObject = New("Menu Camera", null, new Vector3(0, ui, -10));
		var controller = cameraObject.AddComponent<MenuController>();
		controller.MenuCamera = cameraObject.AddComponent<Camera>();
		New("TouchInput").AddComponent<TouchInput>();

		// Closed it waits 20 above the view and slides down into it when opened.
		var g = New("Menu", null, new Vector3(0, ui + 20, 0));
		var text = New("TextContainer", g.transform).transform;
		var menu = g.AddComponent<MenuMain>();
		menu.ScaleForDesktop = menu.ScaleForiPhones = 1;
		menu.TextContainer = text;
		menu.NormalFont = new Font { name = "Normal" };
		menu.BoldFont = new Font { name = "Bold" };
		menu.AudioToggle = Button<ButtonToggleOption>("AudioToggle", text, -4, 3);
		menu.AmbienceToggle = Button<ButtonToggleOption>("AmbienceToggle", text, -4, 2);
		menu.DawnToggle = Button<ButtonToggleOption>("DawnToggle", text, -4, 1);
		menu.ThoughtsToggle = Button<ButtonToggleOption>("ThoughtsToggle", text, -8, 1);
		menu.SaveButton = Button<Button>("SaveButton", text, -8, 3);
		menu.QualityButton = Button<ButtonQualityPreset>("QualityButton", text, 0, 0);
		menu.QualityButton.MainButton = Button<Button>("QualityMainButton", text, -4, 0);
		menu.ResolutionButton = Button<ButtonQualityPreset>("ResolutionButton", text, 0, -1);
		menu.TwitterButton = Button<ButtonSocial>("TwitterButton", text, -4, -2);
		menu.FacebookButton = Button<ButtonSocial>("FacebookButton", text, 0, -2);
		menu.TwitterButton.gameObject.SetActive(false);
		menu.FacebookButton.gameObject.SetActive(false);
		// The quality page, 20 to the right; the container slides left to show it.
		menu.QualityBackButton = Button<Button>("QualityBackButton", text, 16, 3);
		menu.FloraQuality = Button<ButtonQualityLevel>("FloraQuality", text, 20, 3);
		menu.ShadowsQuality = Button<ButtonQualityLevel>("ShadowsQuality", text, 20, 2);
		menu.TexturesQuality = Button<ButtonQualityLevel>("TexturesQuality", text, 20, 1);
		menu.ParticlesQuality = Button<ButtonQualityLevel>("ParticlesQuality", text, 20, 0);
		menu.BloomToggle = Button<ButtonToggleOption>("BloomToggle", text, 17, -1);
		menu.TintToggle = Button<ButtonToggleOption>("TintToggle", text, 21, -1);
		menu.RaysToggle = Button<ButtonToggleOption>("RaysToggle", text, 17, -2);
		menu.AOToggle = Button<ButtonToggleOption>("AOToggle", text, 21, -2);
		menu.LinesToggle = Button<ButtonToggleOption>("LinesToggle", text, 17, -3);
		menu.BlurToggle = Button<ButtonToggleOption>("BlurToggle", text, 21, -3);

		// The message types out at the top left of the menu camera's view; the fade plane behind it
		// waits above the view.
		var message = New("Message", null, new Vector3(0, ui, 0)).AddComponent<TypingText>();
		var fade = New("FadePlane", null, new Vector3(0, ui + 12, 0.5f));
		Shape(New("Plane", fade.transform), Sphere("FadePlane", 12, 4), Mat("Fade", Color.black));
		var generation = New("MountainGeneration").AddComponent<MountainGeneration>();
		generation.Message = message;
		generation.FadePlane = fade.transform;
		generation.MessageBackground = Mat("MessageBackground", Color.black);
		generation.ThoughtsBackground = Mat("ThoughtsBackground", new Color(0.1f, 0.1f, 0.2f));
		generation.MenuController = controller;
		controller.Menu = menu;
	}
}
