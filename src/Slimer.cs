using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using Lean;

public enum RenderQuality { Low, High }

public class Slimer : MonoBehaviour {
	public static RenderQuality renderQuality = RenderQuality.High;

	const string SAVED_SLIME_KEY = "SavedSlime";
	const string FIRST_SLIME = "__first";
	const float SIZE = 5f; // width and height of the slime in world units
	const float CONSTRAINT_STRENGTH = 0.1f;
	const float DAMPING = 0.9f;
	const float FINGER_RADIUS = 0.6f;

	public int xmax = 21;
	public int ymax = 21;
	public int xmid;
	public Mesh mesh;
	public Vector3[] newPos;
	Vector3[] restPos;
	public VectorData[] vecData;
	public Vector3[] defaultHSVs;
	public List<ChildSlime> children = new List<ChildSlime>();

	public float physicsSpeed = 0.3f;
	public float relativeMovementConstraint = 0.02f;
	public bool isFixedDuringSwipe = true;

	public GameObject Bowl;
	public GameObject SlimeChildren;
	public GameObject MainUI;
	public Camera MainCamera;
	public float initialCameraSize;
	public Renderer rend;
	public AudioSource audioSource;
	public Light sceneLight;
	public ProductTester productTester;

	Dictionary<LeanFinger, FingerData> fingers = new Dictionary<LeanFinger, FingerData>();
	HashSet<LeanFinger> disabledFingers = new HashSet<LeanFinger>();

	void Awake() {
		Transform tx = GameObject.Find("Canvas").transform;
		MainUI = GameUtils.FindDeepChild(tx, "MainUI").gameObject;
		Bowl = GameUtils.FindDeepChild(transform, "Bowl").gameObject;
		SlimeChildren = GameUtils.FindDeepChild(transform, "SlimeChildren").gameObject;
		MainCamera = Camera.main;
		initialCameraSize = MainCamera.orthographicSize;
		rend = GetComponent<Renderer>();
		audioSource = GetComponent<AudioSource>();
		sceneLight = GameObject.Find("Light").GetComponent<Light>();
		CreateGrid();
	}

	void Start() {
		productTester = new ProductTester();
		ChangeToSavedSlime();
	}

	public int vi(int x, int y) {
		return x + y * xmax;
	}

	void CreateGrid() {
		xmid = xmax / 2;
		restPos = new Vector3[xmax * ymax];
		vecData = new VectorData[restPos.Length];
		var uv = new Vector2[restPos.Length];
		var triangles = new List<int>();
		for (int y = 0; y < ymax; y++) {
			for (int x = 0; x < xmax; x++) {
				int k = vi(x, y);
				uv[k] = new Vector2(x / (float)(xmax - 1), y / (float)(ymax - 1));
				restPos[k] = new Vector3((uv[k].x - 0.5f) * SIZE, (uv[k].y - 0.5f) * SIZE, 0);
				vecData[k] = new VectorData(false);
				if (x > 0 && y > 0) {
					triangles.AddRange(new[] { vi(x - 1, y - 1), vi(x - 1, y), vi(x, y), vi(x - 1, y - 1), vi(x, y), vi(x, y - 1) });
				}
			}
		}
		// Each vertex is held to its eight neighbours at their rest distance.
		for (int y = 0; y < ymax; y++) {
			for (int x = 0; x < xmax; x++) {
				for (int j = Math.Max(y - 1, 0); j <= Math.Min(y + 1, ymax - 1); j++) {
					for (int i = Math.Max(x - 1, 0); i <= Math.Min(x + 1, xmax - 1); i++) {
						if (i != x || j != y) {
							vecData[vi(x, y)].AddConstraint(vi(i, j), Vector3.Distance(restPos[vi(x, y)], restPos[vi(i, j)]), CONSTRAINT_STRENGTH);
						}
					}
				}
			}
		}
		newPos = (Vector3[])restPos.Clone();
		mesh = new Mesh { vertices = newPos, uv = uv, triangles = triangles.ToArray() };
	}

	void ResetGrid() {
		Array.Copy(restPos, newPos, newPos.Length);
		foreach (VectorData v in vecData) {
			v.velocity = Vector3.zero;
			v.isCurrentlyFixed = false;
		}
		mesh.vertices = newPos;
	}

	void Update() {
		HandleFingers();
		for (int i = 0; i < newPos.Length; i++) {
			VectorData v = vecData[i];
			if (v.isCurrentlyFixed) {
				continue;
			}
			v.velocity += (restPos[i] - newPos[i]) * relativeMovementConstraint;
			foreach (Constraint c in v.constraints) {
				Vector3 d = newPos[c.i] - newPos[i];
				float length = d.magnitude;
				if (c.isActive && length > 0) {
					v.velocity += d * ((length - c.restDistance) / length * c.strength);
				}
			}
		}
		for (int i = 0; i < newPos.Length; i++) {
			if (!vecData[i].isCurrentlyFixed) {
				newPos[i] += vecData[i].velocity * physicsSpeed;
				vecData[i].velocity *= DAMPING;
			}
		}
		mesh.vertices = newPos;
		foreach (ChildSlime c in children) {
			c.Update(newPos);
		}
	}

	void HandleFingers() {
		foreach (VectorData v in vecData) {
			v.isLastFixed = v.isCurrentlyFixed;
			v.isCurrentlyFixed = false;
		}
		disabledFingers.IntersectWith(LeanTouch.Fingers);
		float distanceToCamera = Vector3.Distance(transform.position, MainCamera.transform.position);

		foreach (LeanFinger finger in LeanTouch.Fingers) {
			if (finger.StartedOverGui || disabledFingers.Contains(finger)) {
				continue;
			}
			if (!fingers.TryGetValue(finger, out FingerData fd)) {
				fingers[finger] = fd = new FingerData();
			}
			Vector3 world = finger.GetWorldPosition(distanceToCamera);
			Vector3 last = transform.InverseTransformPoint(world - finger.GetDeltaWorldPosition(distanceToCamera));
			Vector3 delta = transform.InverseTransformPoint(world) - last;
			delta.z = 0;
			fd.averageLocalDelta = (fd.averageLocalDelta + delta) * 0.5f;
			for (int i = 0; i < newPos.Length; i++) {
				if (((Vector2)(newPos[i] - last)).magnitude < FINGER_RADIUS) {
					if (isFixedDuringSwipe) {
						vecData[i].isCurrentlyFixed = true;
						newPos[i] += delta;
					} else {
						vecData[i].velocity += delta;
					}
				}
			}
		}

		// A lifted or disabled finger lets go of its vertices with its average motion.
		foreach (LeanFinger finger in fingers.Keys.ToList()) {
			if (LeanTouch.Fingers.Contains(finger) && !disabledFingers.Contains(finger)) {
				continue;
			}
			foreach (VectorData v in vecData) {
				if (v.isLastFixed && !v.isCurrentlyFixed) {
					v.velocity = fingers[finger].averageLocalDelta;
				}
			}
			fingers.Remove(finger);
		}
	}

	// The fingers now down stop acting on the slime until they lift.
	public void DisableFingers() {
		disabledFingers.UnionWith(LeanTouch.Fingers);
	}

	public void ChangeSlime(string slimeName) {
		foreach (ChildSlime c in children) {
			c.Destroy();
		}
		children.Clear();
		SlimeStorage.Load(slimeName, this);
		Texture2D readable = GameUtils.TextureToReadable(rend.material.mainTexture);
		defaultHSVs = Array.ConvertAll(readable.GetPixels(), c => {
			Color.RGBToHSV(c, out float h, out float s, out float v);
			return new Vector3(h, s, v);
		});
		Destroy(readable);
		ResetGrid();
	}

	public void ChangeToSavedSlime() {
		ChangeSlime(PlayerPrefs.GetString(SAVED_SLIME_KEY, FIRST_SLIME));
		FunShow();
	}

	public void ChangeArrayHueSaturation(Color[] pixels, float hue, float s, float v) {
		for (int i = 0; i < pixels.Length; i++) {
			pixels[i] = Color.HSVToRGB(hue, Mathf.Clamp(defaultHSVs[i].y + s, 0, 1), Mathf.Clamp(defaultHSVs[i].z + v, 0, 1));
		}
	}

	public void EnableSlimeGraphics() {
		rend.enabled = true;
	}

	public void DisableMainUI() {
		MainUI.SetActive(false);
	}

	// Back to the main screen after a round.
	public void FunShow() {
		MainUI.SetActive(true);
		MainCamera.orthographicSize = initialCameraSize;
		Application.targetFrameRate = 60;
	}

	public bool IsEditorKey(KeyCode key) {
#if UNITY_EDITOR
		return Input.GetKey(key);
#else
		return false;
#endif
	}

	public static void AnalyticsEvent(string eventName, Dictionary<string, object> data) {
		Analytics.CustomEvent(eventName, data);
	}

	// The label that SlimeStorage.CreateUserFname put into a user slime's name.
	public static string GetSlimeLabel(string slimeName) {
		int at = slimeName.IndexOf('@');
		if (!slimeName.StartsWith(SlimeStorage.USER_SLIME_PREFIX) || at < 0) {
			return string.Empty;
		}
		return slimeName.Substring(at + 1).Base64NoSlashDecode();
	}

	public static string FormatCredit(int credits) {
		return credits.ToString("N0", CultureInfo.InvariantCulture);
	}
}
