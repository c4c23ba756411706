/*
 * Covers saving slimes to files and loading them back, how stored files are picked and refused,
 * converting lights between directional and spot, and the list button's states.
 * SceneWithFreshFolder points persistentDataPath at a new random temporary folder and creates the
 * storage directory there, so each test starts with no saved files. The light and button tests
 * only need Engine.Reset and objects they build by hand.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StorageTests {
	static Scene SceneWithFreshFolder() {
		var scene = new Scene();
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(SlimeStorage.GetPersistentFilePath());
		return scene;
	}

	[Fact]
	public void AUserSlimeLoadsBackEqualWithItsLabel() {
		Slimer slimer = SceneWithFreshFolder().Slimer;
		var texture = new Texture2D(2, 2) { name = SlimeStorage.USER_TEXTURE };
		Color[] pixels = { new Color(1, 0, 0), new Color(0, 1, 0), new Color(0, 0, 1), new Color(0.2f, 0.2f, 0.2f) };
		texture.SetPixels(pixels);
		slimer.rend.material.mainTexture = texture;
		slimer.rend.material.color = new Color(1, 0.5f, 0.25f);
		slimer.audioSource.pitch = 1.3f;
		slimer.sceneLight.intensity = 0.7f;
		slimer.physicsSpeed = 0.25f;
		slimer.isFixedDuringSwipe = false;
		// The label keeps Hebrew letters and a slash, and GetSlimeLabel must recover it exactly
		// from the generated file name.
		string name = SlimeStorage.CreateUserFname("רך/soft");
		SlimeStorage.Save(SlimeStorage.GetPersistentFname(name), slimer);

		// Loading a different slime resets the pitch to 1, so the values checked next must come
		// from the saved file rather than from what was set before.
		slimer.ChangeSlime("__guess");
		Assert.Equal(1f, slimer.audioSource.pitch);
		slimer.ChangeSlime(name);
		Assert.Equal("Slime(Clone)", slimer.rend.material.name);
		Assert.Equal(0.5f, slimer.rend.material.color.g);
		Assert.Equal(pixels, ((Texture2D)slimer.rend.material.mainTexture).GetPixels());
		Assert.Equal(("slime", 1.3f), (slimer.audioSource.clip.name, slimer.audioSource.pitch));
		Assert.Equal(0.7f, slimer.sceneLight.intensity);
		Assert.Equal((0.25f, false), (slimer.physicsSpeed, slimer.isFixedDuringSwipe));
		Assert.Equal("רך/soft", Slimer.GetSlimeLabel(name));
		// A name not made by CreateUserFname has an empty label.
		Assert.Equal("", Slimer.GetSlimeLabel("__guess"));
	}

	[Fact]
	public void ThePersistentFileWinsAndForeignOrNewerFilesAreRefused() {
		Slimer slimer = SceneWithFreshFolder().Slimer;
		slimer.physicsSpeed = 0.5f;
		SlimeStorage.Save(SlimeStorage.GetPersistentFname("__guess"), slimer);
		// The file saved in the persistent folder is the one read back for "__guess".
		Assert.Equal(0.5f, SlimeStorage.GetSlimeData("__guess").physicsSpeed);

		File.WriteAllBytes(SlimeStorage.GetPersistentFname("foreign"), new byte[64]);
		// A file of 64 zero bytes is refused with IOException.
		Assert.Throws<IOException>(() => SlimeStorage.GetSlimeData("foreign"));
		byte[] newer = File.ReadAllBytes(SlimeStorage.GetPersistentFname("__guess"));
		newer[9] = 8; // version 1.8.0
		File.WriteAllBytes(SlimeStorage.GetPersistentFname("newer"), newer);
		Assert.Throws<SerializationException>(() => SlimeStorage.GetSlimeData("newer"));
	}

	[Fact]
	public void LightsConvertBetweenDirectionalAndSpot() {
		Engine.Reset();
		Light light = new GameObject("Light").AddComponent<Light>();
		light.type = LightType.Directional;
		light.intensity = 2;
		light.transform.localPosition = new Vector3(3, 4, -5);
		var directional = new LightData(light);
		light.type = LightType.Spot;
		light.transform.localPosition = Vector3.zero;

		directional.Apply(light);
		Vector3 forward = light.transform.localRotation * new Vector3(0, 0, 1);
		Assert.True(Vector3.Distance(forward, new Vector3(-3, -4, 5).normalized) < 0.001f);
		// √50 is the distance of (3, 4, -5) from the origin and 4 is its y, so the expected
		// intensity is 2 × 4 / √50 ≈ 1.131.
		Assert.Equal(2 * 4 / MathF.Sqrt(50), light.intensity, 4);

		// A light that already faces the slime gets the fallback angle.
		directional.lightLocalPos = new Vector3(0, 0, -10);
		directional.Apply(light);
		// This uses the stub's tolerant == rather than comparing fields exactly.
		Assert.True(light.transform.localRotation == Quaternion.Euler(10, -8, 0));

		light.intensity = 1;
		var spot = new LightData(light);
		light.type = LightType.Directional;
		spot.Apply(light);
		// A spot light of intensity 1 becomes a directional light of intensity 2.5.
		Assert.Equal(2.5f, light.intensity, 4);
	}

	[Fact]
	public void AListButtonShowsItsLabelAndStates() {
		Engine.Reset();
		// Scene.Child takes the name first, so this helper reorders the arguments.
		GameObject Child(GameObject parent, string name) => Scene.Child(name, parent);
		var button = new GameObject("ListButton");
		button.AddComponent<RawImage>();
		GameObject locked = Child(button, "LockedPanel"), available = Child(button, "AvailablePanel"), isNew = Child(button, "NewPanel");
		Slider slider = Child(locked, "CreditSlider").AddComponent<Slider>();
		Text price = Child(locked, "PriceText").AddComponent<Text>();
		Child(available, "PriceText").AddComponent<Text>();
		Child(button, "DeleteButton");
		Child(button, "LabelBackground");
		Text label = Child(button, "SlimeLabel").AddComponent<Text>();

		var element = new SlimeUIElement(SlimeStorage.CreateUserFname("שלום 12"), button, new Texture2D(2, 2), 1500, "");
		// The right-to-left label is put into visual order, so the Hebrew is reversed and the
		// digits keep their order.
		Assert.Equal("12 םולש", label.text);
		// The price is shown with a thousands separator.
		Assert.Equal("1,500", price.text);
		element.SetDisplay(1000);
		// With 1000 credits and a price of 1500, the button is locked and the slider shows
		// progress 1000/1500.
		Assert.Equal((true, false, 1000 / 1500f), (locked.activeSelf, available.activeSelf, slider.value));
		element.SetDisplay(2000);
		Assert.Equal((false, true, false), (locked.activeSelf, available.activeSelf, isNew.activeSelf));
		element.Purchase();
		element.SetDisplay(0);
		// After purchase, credits no longer matter: the locked and available panels are hidden and
		// the new mark shows until Use.
		Assert.Equal((false, false, true), (locked.activeSelf, available.activeSelf, isNew.activeSelf));
		element.Use();
		element.SetDisplay(0);
		Assert.False(isNew.activeSelf);
	}
}
