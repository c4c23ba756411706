/*
 * Tests the slime's touch physics, the product-test variant drawing and the guess buttons' layout.
 * Drags go through the Scene helper, and each result is read from vertex positions, PlayerPrefs or
 * RectTransform sizes.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class SlimeTests {
	[Fact]
	public void AFingerDragsTheSlimeWhichSpringsBack() {
		var scene = new Scene();
		Slimer slimer = scene.Slimer;
		Assert.Equal("Slime(Clone)", slimer.rend.material.name);
		Assert.NotNull(GameObject.Find("MonsterButton"));
		// Vertex indices from vi: the last column and the middle column, both on the middle row.
		int edge = slimer.vi(slimer.xmax - 1, slimer.ymax / 2), centre = slimer.vi(slimer.xmid, slimer.ymax / 2);

		// Held fixed: the edge at x 2.5 goes with the finger, 192 pixels a unit.
		scene.Touch(1000, 960);
		// 96 pixels is 0.5 units at 192 per unit, so the edge goes from 2.5 to about 3.0.
		scene.Move(1096, 960);
		Assert.InRange(slimer.newPos[edge].x, 2.98f, 3.02f);
		scene.Release();
		scene.Wait(3);
		// After release the spring pulls the mesh back to its rest width of about 5 (edges at
		// ±2.5).
		Assert.InRange(slimer.mesh.bounds.size.x, 4.98f, 5.05f);

		// Pushed through velocity.
		slimer.isFixedDuringSwipe = false;
		scene.Touch(540, 960);
		scene.Move(600, 960);
		// When the slime is not held fixed, the drag adds velocity, so even the centre vertex is
		// carried along.
		Assert.True(slimer.newPos[centre].x > 0.1f);

		// A disabled finger no longer moves it.
		slimer.DisableFingers();
		scene.Move(800, 960);
		scene.Wait(3);
		// The disabled finger's move is ignored, so the centre settles back near 0.
		Assert.InRange(slimer.newPos[centre].x, -0.02f, 0.02f);
	}

	[Fact]
	public void ProductTestVariantsAreDrawnOnceAndKept() {
		var scene = new Scene();
		Assert.Equal(0, scene.Slimer.productTester.Test(ProdTestType.ExampleTest));
		Assert.True(PlayerPrefs.HasKey("ExampleTest"));
		var tester = new ProductTester();
		tester.ActivateAll();
		Assert.Equal(1, PlayerPrefs.GetInt("ExampleTest"));
		// Variant 1 has no probability now: it moves on, wrapping to 0.
		Assert.Equal(0, new ProductTester().Test(ProdTestType.ExampleTest));

		// InitTest is private, so it is called by reflection. Its three floats weight variants 0
		// to 2, and here only variant 2 gets weight.
		MethodInfo initTest = typeof(ProductTester).GetMethod("InitTest", BindingFlags.Instance | BindingFlags.NonPublic);
		// Clears the stored variant, so InitTest draws a new one.
		PlayerPrefs.DeleteAll();
		initTest.Invoke(tester, new object[] { ProdTestType.ExampleTest, 0f, 0f, 1f });
		Assert.Equal(2, tester.Test(ProdTestType.ExampleTest));
		// A negative weight raises ArgumentException, which reflection wraps in
		// TargetInvocationException.
		var error = Assert.Throws<TargetInvocationException>(() => initTest.Invoke(tester, new object[] { ProdTestType.ExampleTest, -1f, 1f, 0f }));
		Assert.IsType<System.ArgumentException>(error.InnerException);
	}

	[Fact]
	public void GuessButtonsAreSquaresAsHighAsTheirRow() {
		var scene = new Scene();
		scene.Click("GuessButton");
		var row = GameObject.Find("GuessColors").GetComponent<RectTransform>();
		var button = GameObject.Find("ColorButton2").GetComponent<RectTransform>();
		Assert.Equal(new Vector2(240, 240), button.sizeDelta);
		row.sizeDelta = new Vector2(800, 180);
		scene.Frames(1);
		// The button stays square and takes the row's height: 240 at first, then 180 once the row
		// is 180 high and a frame has run.
		Assert.Equal(new Vector2(180, 180), button.sizeDelta);
	}
}
