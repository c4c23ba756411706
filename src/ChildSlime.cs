using UnityEngine;

// An object (an eye, a mouth) that rides on one vertex of the slime.
public class ChildSlime {
	GameObject obj;
	int vecIndex;
	int xmax;
	float zdelta;
	float zrotation;

	public ChildSlime(GameObject obj, int vecIndex, int xmax, float scale, bool isFlipped, float zdelta, float zrotation) {
		this.obj = obj;
		this.vecIndex = vecIndex;
		this.xmax = xmax;
		// A flipped child sits behind the surface instead of in front of it.
		this.zdelta = isFlipped ? -zdelta : zdelta;
		this.zrotation = zrotation;
		obj.transform.localScale = Vector3.one * scale;
	}

	// Places the object on its vertex, zdelta along the surface's normal, turned with the surface.
	public void Update(Vector3[] newPos) {
		Vector3 right = newPos[vecIndex + 1] - newPos[vecIndex - 1];
		Vector3 up = newPos[vecIndex + xmax] - newPos[vecIndex - xmax];
		obj.transform.localPosition = newPos[vecIndex] + Vector3.Cross(right, up).normalized * zdelta;
		obj.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(right.y, right.x) * Mathf.Rad2Deg + zrotation);
	}

	public void Destroy() {
		Object.Destroy(obj);
	}
}
