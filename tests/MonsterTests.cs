/*
 * Opens a monster visit and checks that its face children follow a slime drag and that a tap plays
 * sounds. The sound and animation messages are caught by redirecting Console output into a
 * StringWriter.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MonsterTests {
	[Fact]
	public void AVisitGivesAFaceThatFollowsTheSlimeAndAnswersTouches() {
		var scene = new Scene();
		var output = new StringWriter();
		Console.SetOut(output);
		try {
			scene.Click("MonsterButton");
			Transform face = scene.Slimer.SlimeChildren.transform;
			Assert.Equal(3, face.childCount);
			Vector3 eye = face.GetChild(0).localPosition;
			// Drag the slime at the eye (0.5, -0.75), 192 pixels a unit.
			scene.Touch(636, 816);
			// 60 pixels at 192 per unit is about 0.31 units, so the eye should move by roughly
			// that much along x.
			scene.Move(696, 816);
			Assert.InRange(face.GetChild(0).localPosition.x - eye.x, 0.25f, 0.35f);
			scene.Release();

			scene.Wait(1);
			scene.Tap(540, 960);
			Assert.True(scene.Monster.audioOuch.isPlaying);
			Assert.Contains("Sound: ouch", output.ToString());
			Assert.Contains("MonsterMouth(Clone): Open", output.ToString());
			Assert.DoesNotContain("Sound: yawn", output.ToString());
			// The yawn comes only after 5.1 more seconds without touches, so it must be absent
			// before this wait.
			scene.Wait(5.1f);
			Assert.Contains("Sound: yawn", output.ToString());

			scene.Click("MonsterCloseButton");
			Assert.Equal(0, face.childCount);
			Assert.NotNull(GameObject.Find("MainUI"));
			Assert.Null(GameObject.Find("MonsterPanel"));
		} finally {
			// Gives the console back an auto-flushing writer, because the StringWriter would
			// otherwise keep catching the output of later tests.
			Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
		}
	}
}
