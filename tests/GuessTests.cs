/*
 * xUnit tests that play the colour-guess round through the Scene helper (clicking buttons,
 * stirring, waiting) and check which panels GameObject.Find sees, the revealed texture's hue and
 * the guess count that PlayerPrefs keeps. Parallel runs are turned off because the tests share
 * static state such as found objects and PlayerPrefs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GuessTests {
	/// <summary>
	/// Finds the button, then its nested "Color" child, and reduces that Image's colour to a hue,
	/// so it can be compared with the revealed texture.
	/// </summary>
	static float Hue(string button) => GameUtils.GetColorHue(GameObject.Find(button).FindDeepChild("Color").GetComponent<Image>().color);

	[Fact]
	public void ARoundRevealsTheRightColourAndEndsOnTheMainScreen() {
		var scene = new Scene();
		scene.Click("GuessButton");
		scene.Click("ColorButton1");
		scene.Stir(17);
		scene.Wait(2);
		Assert.True(scene.Slimer.mesh.bounds.size.z > 0.01f); // the spiral pushes the grid
		scene.Wait(4);
		bool correct = GameObject.Find("GuessCorrectPanel") != null;
		Assert.NotEqual(correct, GameObject.Find("GuessWrongPanel") != null);
		var texture = (Texture2D)scene.Slimer.rend.material.mainTexture;
		// Reads the pixel at column 128, row 128, since rows lie texture.width apart in the flat
		// pixel array.
		float revealed = GameUtils.GetColorHue(texture.GetPixels()[128 + 128 * texture.width]);
		// Exactly one button's hue must match the revealed colour, and which one depends on which
		// result panel was shown.
		Assert.Equal(correct, Math.Abs(revealed - Hue("ColorButton1")) < 0.01f);
		Assert.Equal(!correct, Math.Abs(revealed - Hue("ColorButton2")) < 0.01f);

		scene.Click("GuessDoneButton");
		Assert.Null(GameObject.Find("GuessPanel"));
		Assert.NotNull(GameObject.Find("MainUI"));
	}

	[Fact]
	public void ACancelledRoundEndsAtOnceAndKeepsTheSlimesSettings() {
		var scene = new Scene();
		scene.Click("GuessButton");
		scene.Click("ColorButton2");
		scene.Stir(3);
		scene.Click("GuessCancelButton");
		Assert.Null(GameObject.Find("GuessPanel"));
		Assert.NotNull(GameObject.Find("MainUI"));
		Assert.True(scene.Slimer.isFixedDuringSwipe);
		// Picking a colour spent a guess and cancelling does not give it back, which leaves 1, the
		// same count a charge leaves in the test below.
		Assert.Equal(1, scene.Guess.GetAvailableGuessCount());
	}

	[Fact]
	public void GuessesComeBackEachFullPeriodUpToTheCap() {
		var scene = new Scene();
		void Set(int count, double minutesAgo) {
			PlayerPrefs.SetInt("GuessAvailableCount", count);
			GameUtils.SetPrefsDate("LastChallengeTime", DateTime.UtcNow.AddMinutes(-minutesAgo));
		}
		Set(0, 20);
		Assert.Equal(1, scene.Guess.GetAvailableGuessCount());
		Set(0, 45);
		Assert.Equal(2, scene.Guess.GetAvailableGuessCount());
		// The period is 20 minutes: 45 minutes gives two periods plus 5 minutes, so the next guess
		// comes in 15 minutes (900 s). The range allows for a second or two of run time.
		Assert.InRange(scene.Guess.GetSecondsToNextGuess(), 898, 900);
		Set(1, 100);
		Assert.Equal(2, scene.Guess.GetAvailableGuessCount());

		// Charging from a full count starts the period from now.
		scene.Click("GuessButton");
		scene.Click("ColorButton1");
		Assert.Equal(1, scene.Guess.GetAvailableGuessCount());
		// After the charge, a full 20-minute period (1200 s) runs from the click.
		Assert.InRange(scene.Guess.GetSecondsToNextGuess(), 1198, 1200);
	}
}
