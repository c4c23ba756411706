/*
 * A SlimeData is filled from a Slimer's material, audio source, light and three physics fields,
 * and Apply writes the same values back onto a Slimer. The version comes from
 * SlimeStorage.currentVersion when the data is built and is not read by Apply. The Serializable
 * structs hold Color, Vector3 and Quaternion as plain floats and convert implicitly both ways.
 */
using UnityEngine;

// What makes a slime, as saved in a .slm file.
[System.Serializable]
public class SlimeData {
	public MaterialData materialData;
	public AudioSourceData audioSourceData;
	public LightData lightData;

	public float physicsSpeed;
	public float relativeMovementConstraint;
	public bool isFixedDuringSwipe;

	public byte[] version;

	public SlimeData(Slimer slimer) {
		version = SlimeStorage.currentVersion;
		materialData = new MaterialData(slimer.rend.material);
		audioSourceData = new AudioSourceData(slimer.audioSource);
		lightData = new LightData(slimer.sceneLight);
		physicsSpeed = slimer.physicsSpeed;
		relativeMovementConstraint = slimer.relativeMovementConstraint;
		isFixedDuringSwipe = slimer.isFixedDuringSwipe;
	}

	public void Apply(Slimer slimer) {
		// The material is replaced with whatever materialData.GetMaterial returns rather than
		// edited in place.
		slimer.rend.material = materialData.GetMaterial();
		audioSourceData.Apply(slimer.audioSource);
		lightData.Apply(slimer.sceneLight);
		slimer.physicsSpeed = physicsSpeed;
		slimer.relativeMovementConstraint = relativeMovementConstraint;
		slimer.isFixedDuringSwipe = isFixedDuringSwipe;
	}
}

[System.Serializable]
public struct SerializableColor {
	public float r, g, b, a;

	public static implicit operator SerializableColor(Color c) {
		return new SerializableColor { r = c.r, g = c.g, b = c.b, a = c.a };
	}

	public static implicit operator Color(SerializableColor c) {
		return new Color(c.r, c.g, c.b, c.a);
	}
}

[System.Serializable]
public struct SerializableVector3 {
	public float x, y, z;

	public static implicit operator SerializableVector3(Vector3 v) {
		return new SerializableVector3 { x = v.x, y = v.y, z = v.z };
	}

	/// <summary>
	/// A Vector2 is stored with z = 0.
	/// </summary>
	public static implicit operator SerializableVector3(Vector2 v) {
		return new SerializableVector3 { x = v.x, y = v.y };
	}

	public static implicit operator Vector3(SerializableVector3 v) {
		return new Vector3(v.x, v.y, v.z);
	}

	/// <summary>
	/// Going back to a Vector2 drops z.
	/// </summary>
	public static implicit operator Vector2(SerializableVector3 v) {
		return new Vector2(v.x, v.y);
	}
}

[System.Serializable]
public struct SerializableQuaternion {
	public float x, y, z, w;

	/// <summary>
	/// The four components are copied as they are, with no normalizing.
	/// </summary>
	public Quaternion ToQuaternion() {
		return new Quaternion(x, y, z, w);
	}

	public static implicit operator SerializableQuaternion(Quaternion q) {
		return new SerializableQuaternion { x = q.x, y = q.y, z = q.z, w = q.w };
	}

	public static implicit operator Quaternion(SerializableQuaternion q) {
		return q.ToQuaternion();
	}
}
