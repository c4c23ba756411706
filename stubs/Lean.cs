// Stand-in for the Lean Touch input package (namespace Lean): the fingers now down. The device
// side (putting fingers down, moving them, a tap) is done by the program that hosts the game.
using System.Collections.Generic;
using UnityEngine;

namespace Lean {
	public class LeanFinger {
		public Vector2 ScreenPosition, LastScreenPosition, StartScreenPosition;
		public bool StartedOverGui, Tap;

		public Vector2 DeltaScreenPosition => ScreenPosition - LastScreenPosition;

		public Vector3 GetWorldPosition(float distance) => ToWorld(ScreenPosition, distance);

		public Vector3 GetDeltaWorldPosition(float distance) => ToWorld(ScreenPosition, distance) - ToWorld(LastScreenPosition, distance);

		static Vector3 ToWorld(Vector2 p, float distance) => Camera.main.ScreenToWorldPoint(new Vector3(p.x, p.y, distance));
	}

	public static class LeanTouch {
		public static List<LeanFinger> Fingers = new List<LeanFinger>();
	}
}
