/*
 * Saves and loads slime files and the data objects they carry, and tracks the purchase state
 * behind slime list buttons. Save writes a fixed byte code, then the three version bytes, then a
 * BinaryFormatter graph of SlimeData. GetSlimeData reads that same sequence back and rejects a
 * wrong code or an unsupported version. MaterialData, AudioSourceData and LightData capture Unity
 * components as asset names and plain values, and rebuild them through Apply from Resources
 * folders chosen by Slimer.renderQuality. SlimeUIElement wraps one list button and keeps purchase
 * and usage counts in PlayerPrefs.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using NBidi;

/// <summary>
/// Snapshot of a material as a template name, texture names and shader values, so it can be
/// serialized and later rebuilt on a fresh copy of the named material.
/// </summary>
[System.Serializable]
public class MaterialData {
	public string name;
	public SerializableColor color;

	public string mainTx;
	public string normalTx;
	public string detailAlbedoTx;
	public string metallicTx;

	public float smoothness = 0f;
	public float smoothnessMetallic = 0f;
	public float metallic;
	public float normalScale = 0f;

	public SerializableVector3 txOffset;
	public SerializableVector3 txScale;

	public bool isEmission = false;
	public SerializableColor emissionColor;

	public byte[] userTexturePng;

	/// <summary>
	/// Set to SlimeStorage.currentVersion on construction, recording the format that produced this
	/// object.
	/// </summary>
	public byte[] version;

	public MaterialData(Material mat) {
		version = SlimeStorage.currentVersion;
		if (mat != null) {
			// The stored name is what GetMaterial later appends to MATERIAL_PATH to find the
			// template.
			name = mat.name.CleanObjName();
			// The particle shader keeps its tint in _EmisColor rather than the main color, so that
			// property is captured instead; Apply writes the value back to both places.
			if (mat.shader.name == "Mobile/Particles/VertexLit Blended") {
				color = mat.GetColor("_EmisColor");
			} else {
				color = mat.color;
			}
			Debug.Log(">>>>>>>> " +mat.shader.name+" / "+mat.name+": "+color);

          	// Only texture names are kept and Apply reloads each one from Resources; a null
          	// texture becomes an empty name, which LoadTexture maps back to null.
          	mainTx = (mat.mainTexture == null) ? string.Empty : mat.mainTexture.name;
			// A texture named USER_TEXTURE has no asset to reload, so its pixels are embedded as
			// PNG bytes; the cast expects a Texture2D.
			if (mainTx == SlimeStorage.USER_TEXTURE) {
				Texture2D tx = (Texture2D)mat.mainTexture;
				userTexturePng = tx.EncodeToPNG();
			}

          	Texture n = mat.GetTexture("_BumpMap");
          	normalTx = (n == null) ? string.Empty : n.name;
				
          	Texture d = mat.GetTexture("_DetailAlbedoMap");
          	detailAlbedoTx = (d == null) ? string.Empty : d.name;

          	Texture m = mat.GetTexture("_MetallicGlossMap");
          	metallicTx = (m == null) ? string.Empty : m.name;

          	metallic = mat.GetFloat("_Metallic");
			// smoothness comes from _GlossMapScale and smoothnessMetallic from _Glossiness, and
			// Apply writes each back to the same property.
			smoothness = mat.GetFloat("_GlossMapScale");
			smoothnessMetallic = mat.GetFloat("_Glossiness");
			normalScale = mat.GetFloat("_BumpScale");

			txOffset = mat.mainTextureOffset;
          	txScale = mat.mainTextureScale;

			isEmission = mat.IsKeywordEnabled("_EMISSION");
			emissionColor = mat.GetColor("_EmissionColor");
		}
	}

	/// <summary>
	/// Returns null when the name is empty or no template exists under the quality-dependent
	/// MATERIAL_PATH; otherwise the stored values go onto a new instance, so the loaded asset
	/// itself is left unchanged.
	/// </summary>
	public Material GetMaterial() {
		if (name == string.Empty) return null;
		Material mat = Resources.Load<Material>(SlimeStorage.MATERIAL_PATH+name);
		if (mat == null) {
			Debug.LogWarning("Unable to load material: "+ SlimeStorage.MATERIAL_PATH +name);
			return null;
		}
		mat = GameObject.Instantiate<Material>(mat);
		Apply(mat);
		return mat;
	}

	/// <summary>
	/// Returns null for a null or empty name. Below High quality it tries TEXTURE_LOW_PATH first
	/// and falls back to TEXTURE_PATH, so a texture missing from the low set still loads at full
	/// resolution.
	/// </summary>
	Texture LoadTexture(string txname) {

		if (string.IsNullOrEmpty (txname)) {
			return null;
		}

		Texture tx = null;

		if (Slimer.renderQuality != RenderQuality.High) {
			tx = Resources.Load<Texture>(SlimeStorage.TEXTURE_LOW_PATH + txname);
		}

		if (tx == null) {
			tx = Resources.Load<Texture>(SlimeStorage.TEXTURE_PATH + txname);
		}

		return tx;
	}

	/// <summary>
	/// Writes every stored value onto mat; GetMaterial calls it on a fresh instance, but calling it
	/// on an existing material overwrites that material's settings.
	/// </summary>
	public void Apply(Material mat) {
		mat.color = color;
		mat.SetColor("_EmisColor", color);
		
		if (userTexturePng != null) {
			// The 2x2 size is only a starting size, since LoadImage resizes the texture to the
			// PNG's dimensions. Naming it mainTx keeps it recognisable as a user texture if this
			// material is captured again.
			Texture2D tx = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			tx.LoadImage(userTexturePng);
			tx.wrapMode = TextureWrapMode.Repeat;
			tx.name = mainTx;
			tx.Apply();
			mat.mainTexture = tx;
		} else {
			mat.mainTexture = mainTx == string.Empty ? null : LoadTexture (mainTx);
		}

		// Can be Missing (null)
		mat.SetTexture("_BumpMap", LoadTexture (normalTx));
		
		Texture detailTx = LoadTexture(detailAlbedoTx);
        mat.SetTexture("_DetailAlbedoMap", detailTx);
        // The detail keyword follows whether a detail texture was found, so a missing texture also
        // turns the detail pass off.
        SetKeyword(mat, "_DETAIL_MULX2", detailTx != null);
		
		Texture metallicTexture = LoadTexture(metallicTx);
		mat.SetTexture("_MetallicGlossMap",metallicTexture);
		SetKeyword(mat, "_METALLICGLOSSMAP", metallicTexture != null);

		mat.SetFloat("_Metallic", metallic);
		// The same smoothness value feeds both _Shininess and _GlossMapScale.
		mat.SetFloat("_Shininess", smoothness);
        mat.SetFloat("_GlossMapScale", smoothness);
		mat.SetFloat("_Glossiness", smoothnessMetallic);
		
		mat.SetFloat("_BumpScale", normalScale);
		
		mat.mainTextureOffset = txOffset;
		mat.mainTextureScale = txScale;

		if (isEmission) {
			mat.EnableKeyword("_EMISSION");
		} else {
			mat.DisableKeyword("_EMISSION");
		}
        mat.SetColor("_EmissionColor", emissionColor);
  	}

	/// <summary>
	/// Switches a shader keyword on or off and logs a warning whenever that changes its current
	/// state.
	/// </summary>
	void SetKeyword(Material mat, string keyword, bool isEnabled) {
          if (mat.IsKeywordEnabled(keyword) != isEnabled) {
            Debug.LogWarning("Keyword was not previously enabled. This will probably not work on a mobile device");
          }
          if (isEnabled) {
            mat.EnableKeyword(keyword);
          } else {
            mat.DisableKeyword(keyword);
          }
        }
}

/// <summary>
/// Keeps an audio source's clip as a name under AUDIO_PATH plus its pitch; Apply reloads the clip
/// by that name.
/// </summary>
[System.Serializable]
public class AudioSourceData {
	public string clipName;
	public float pitch;

	public byte[] version;
	
	public AudioSourceData(AudioSource audioSrc) {
		version = SlimeStorage.currentVersion;
		clipName = audioSrc.clip.name;
		pitch = audioSrc.pitch;
	}
	
	public void Apply(AudioSource audioSrc) {
		audioSrc.clip = Resources.Load<AudioClip>(SlimeStorage.AUDIO_PATH+clipName);
		audioSrc.pitch = pitch;
	}
}

/// <summary>
/// Captures a light's type, intensity, color and local pose; Apply can remap the intensity when the
/// stored type differs from the target light's type.
/// </summary>
[System.Serializable]
public class LightData {
	public bool isActive;
	public LightType lightType;
	public float lightIntensity = 0f;
	public SerializableColor lightColor;
	public SerializableVector3 lightLocalPos;
	public SerializableQuaternion lightLocalRotation;

	public byte[] version;

	/// <summary>
	/// Leaves every light value at its default and only stamps the version.
	/// </summary>
	public LightData() {
		version = SlimeStorage.currentVersion;
	}

	public LightData(Light l) {
	isActive = l.gameObject.activeSelf;
		lightType = l.type;
		lightIntensity = l.intensity;
		lightColor = l.color;
		lightLocalPos = l.transform.localPosition;
		lightLocalRotation = l.transform.localRotation;
		version = SlimeStorage.currentVersion;
	}
		
	public void Apply(Light l) {
		if (l == null) return;
		
		l.color = lightColor;
		l.transform.localPosition = lightLocalPos;
		l.transform.localRotation = lightLocalRotation;

		// For matching types the intensity is copied as is. Only directional-to-spot and
		// spot-to-directional are converted; any other mismatch logs an error and copies the raw
		// value.
		if (lightType == l.type) {
			l.intensity = lightIntensity;
		} else if (lightType == LightType.Directional && l.type == LightType.Spot) {
			// The test is on the stored rotation, not on the light's current one.
			if (lightLocalRotation.ToQuaternion() == Quaternion.identity) {
				// If there is no angle, just focus it on the slime.
				l.transform.LookAt(Vector3.zero);

				if (l.transform.localRotation == Quaternion.identity) {
					// Only a light that LookAt left unturned (it already faced the slime) gets this angle.
					// Originally, we had 0,0,-15 for the outside light, but since it's inconsistent
					// (the direction light has no z-angle)
					l.transform.localEulerAngles = new Vector3(10f,-8f,0f);
				}
			}


			Debug.Log (">>>>>>>> lightIntensity: " + lightIntensity + ", distance: " + l.transform.position.magnitude);

			// Convert a directional light (inside actuator) to a spot light:
			//
			// We want near intensity to be higher, so we don't just divide by the distance.
			// Instead we divide by 4 and use a max of 1...
			// e.g. if lightIntensity was 40 (which is huge), a distance of 40 will be 10, a distance 10 will be 1.
			float mult = 4f / Mathf.Max (l.transform.position.magnitude, 0.1f);
			l.intensity = Mathf.Clamp (lightIntensity * mult, 0.5f, 1.7f);
		} else if (lightType == LightType.Spot && l.type == LightType.Directional) {

			// Convert the spot light (inside actuator) to a directional light
			// Do the same as above but in reverse
			float invmult = Mathf.Max (l.transform.position.magnitude, 0.1f) / 4f;
			l.intensity = Mathf.Max (0.5f, lightIntensity * invmult);
		} else {
			Debug.LogError ("Unsupported light types: (lightType=" + lightType + ", l.type=" + l.type);
			l.intensity = lightIntensity;
		}

	}
}

public class SlimeStorage {
	/// <summary>
	/// Written after the file code in every save and used as the upper bound when loading; the data
	/// objects also stamp it into their version field.
	/// </summary>
	public static byte[] currentVersion = new byte[]{1,7,0};

	/// <summary>
	/// Header that Save writes first and that GetDataVersion must match byte for byte before
	/// anything else is read.
	/// </summary>
	static byte[] slimeFileCode = new byte[] {9,8,0,1,6,7,0,2};

	public const string AUDIO_PATH = "Audio/";
	public const string MATERIAL_HIGH_PATH = "Materials/";
	public const string MATERIAL_LOW_PATH = "Materials-Low/";
	public const string MESH_PATH = "Meshes/";
	public const string TEXTURE_PATH = "Textures/";
	public const string TEXTURE_LOW_PATH = "Textures-Low/";
	public const string SLIME_PATH = "Slimes/";
	public const string ICON_PATH = "Icons/";

	/// <summary>
	/// Main-texture name that marks a user-supplied image; MaterialData stores the pixels of such a
	/// texture instead of its name.
	/// </summary>
	public const string USER_TEXTURE = "__user";
	public const string USER_SLIME_PREFIX = "__user_";

	/// <summary>
	/// Resolves to the high or low material folder on each access, so it follows changes to
	/// Slimer.renderQuality.
	/// </summary>
	public static string MATERIAL_PATH {
		get { return (Slimer.renderQuality == RenderQuality.High) ? 
				MATERIAL_HIGH_PATH : 
				MATERIAL_LOW_PATH; }
	}

	/// <summary>
	/// Expects at least three bytes; any extra bytes are ignored.
	/// </summary>
	public static long VerToNum(byte[] v) {
		return VerToNum (v [0], v [1], v [2]);
	}

	/// <summary>
	/// Packs a version into one number with base 256 per part, so versions compare numerically:
	/// 1.7.0 gives 65536 + 1792 = 67328, and every 1.x.y falls between 65536 and 131071.
	/// </summary>
	public static long VerToNum(byte v0, byte v1 = 0, byte v2 = 0) {
		return (v0 * 256 * 256 + v1 * 256 + v2);
	}

	public static string VerToStr(byte[] v) {
		return v [0] + "." + v [1] + "." + v [2];
	}

    /// <summary>
    /// A file in persistent data takes precedence over one with the same name in streaming assets;
    /// the asset path is returned even if no file exists there.
    /// </summary>
    public static string SolveSlimeFilename(string fname)
    {
        var persistentFname = GetPersistentFname(fname);
         if (File.Exists(persistentFname))
        {
            return persistentFname;
        }
        return GetAssetFname(fname);
    }

    public static string GetSortableFilename(string prefix,string suffix="") {
        // Seconds remaining until 2100, so newer names sort first.
        var year2100 = new System.DateTime(2100, 1,1, 0, 0, 0, System.DateTimeKind.Utc);
        var time = year2100 - System.DateTime.UtcNow;
        // The count is cut to whole seconds, so two names made within the same second with the
        // same prefix and suffix come out identical.
        var t= (long)time.TotalSeconds;
        var fname = prefix+t;
        if (suffix!=string.Empty) fname+=suffix;
        return fname;
    }

    /// <summary>
    /// Builds a user slime name from USER_SLIME_PREFIX, the seconds count, and '@' followed by the
    /// encoded label.
    /// </summary>
    public static string CreateUserFname(string label) {
        label = label.Base64NoSlashEncode();// Allow 'text/json' like keys
        return GetSortableFilename(USER_SLIME_PREFIX,"@"+label);
    }

    /// <summary>
    /// These path helpers add the folder constant and a fixed extension (.slm for slimes, .jpg for
    /// icons) under the persistent or streaming-assets root.
    /// </summary>
    public static string GetPersistentFname(string fname) {
        return Path.Combine (Application.persistentDataPath, SLIME_PATH+fname+".slm");
    }

    public static string GetAssetFname(string fname) {
        return Path.Combine (Application.streamingAssetsPath, SLIME_PATH+fname+".slm");
    }

    public static string GetAssetIconFname(string fname) {
        return Path.Combine (Application.streamingAssetsPath, ICON_PATH+fname+".jpg");
    }

    public static string GetPersistentIconFname(string fname) {
        return Path.Combine (Application.persistentDataPath, ICON_PATH+fname+".jpg");
    }

    public static string GetPersistentFilePath() {
        return Path.Combine (Application.persistentDataPath, SLIME_PATH);
    }

    public static string GetPersistentIconPath() {
        return Path.Combine (Application.persistentDataPath, ICON_PATH);
    }

    /// <summary>
    /// An empty name is logged and ignored. The write order of file code, version bytes and
    /// serialized SlimeData must match what GetDataVersion and GetSlimeData read back, and
    /// File.Create replaces any existing file.
    /// </summary>
    public static void Save(string fname, Slimer slimer) {

        if (fname==string.Empty) {
            Debug.LogError("Missing file name");
            return;
        }
		
        SlimeData sd = new SlimeData(slimer);

        BinaryFormatter bf = new BinaryFormatter();
		
        FileStream stream = File.Create(fname);
        // The finally block releases the file handle even if serialization throws.
        try {
            stream.Write(slimeFileCode,0,slimeFileCode.Length);
            stream.Write(currentVersion,0,currentVersion.Length);
		
            bf.Serialize(stream, sd);
        } finally {
            stream.Close();
        }
		
        FileInfo info = new FileInfo(fname);
        // Size is reported in whole kilobytes by integer division.
        Debug.Log("Cutout '" + fname + "' saved (size=" + (info.Length/1024) + " KB)");
	}

	/// <summary>
	/// Reads code.Length bytes and compares them with code, throwing IOException on any difference,
	/// then reads as many version bytes as currentVersion holds. This leaves the stream at the
	/// serialized payload. Errors are logged and rethrown.
	/// </summary>
	static byte[] GetDataVersion(Stream data, byte[] code) {
		byte[] ver = new byte[currentVersion.Length]; 
		try {
			byte[] header = new byte[code.Length];
			data.Read(header, 0, header.Length);
			
			bool eq = true;
			for(int i=0 ; i<code.Length ; i++) { if (header[i] != code[i]) { eq = false; break; } }
			
			if (!eq) throw new IOException("Illegal CutoutStorage file header");
			
			data.Read(ver, 0, ver.Length);
			
		} catch (System.Exception e) { Debug.LogException(e); throw; }	
		return ver;
	}
		
	/// <summary>
	/// Resolves the name to persistent or asset storage, reads the whole file into memory, checks
	/// header and version, then deserializes SlimeData. Failures are logged and rethrown rather
	/// than turned into a null result.
	/// </summary>
	public static SlimeData GetSlimeData(string fname) {
        fname = SolveSlimeFilename(fname);
		Debug.Log("Loading slime data from: "+fname);

        // Get the slime file,
        // no matter if it's asset or persistent.

        BinaryFormatter bf = new BinaryFormatter();
        SlimeData sd = null;
        
        var www = GameUtils.ReadFromFile(fname);
        Stream stream = new MemoryStream(www.bytes);
		
        if (stream == null) {
            return null;
        }
		try {
			byte[] ver = GetDataVersion(stream,slimeFileCode);
			
			// Accepts versions from 1.0.0 through currentVersion; a file written by a newer
			// format, or below 1.0.0, is rejected.
			if (VerToNum (ver) < VerToNum (1, 0, 0) || VerToNum (ver) > VerToNum (currentVersion)) {
				throw new SerializationException ("Unsupported file version: " + VerToStr (ver));
			}
			
			if (VerToNum (ver) <= VerToNum (currentVersion)) {
				sd = (SlimeData)bf.Deserialize (stream);
			}
		} catch (System.Exception e) {
			Debug.LogException(e);
			throw;
		} finally {
			stream.Close();			
		}
		return sd;
    }

    /// <summary>
    /// Loads the data and applies it to slimer; a null result leaves slimer unchanged.
    /// </summary>
    public static void Load(string fname, Slimer slimer)
    {
		SlimeData sd = GetSlimeData(fname);
        if (sd!=null) sd.Apply(slimer);
    }
}

/// <summary>
/// Binds one slime list button to its purchase state. As a struct, its copies share the same
/// GameObjects, and purchase and usage live in PlayerPrefs under SlimePurchase-name, so a change
/// made through any copy is seen by all of them.
/// </summary>
public struct SlimeUIElement {
	public readonly string name;
	public readonly string label;
	public readonly int cost;

	GameObject ListButton;
	GameObject LockedPanel;
	GameObject AvailablePanel;
	GameObject DeleteButton;
	GameObject NewPanel;

	Slider CreditSlider;

	public readonly Texture2D texture;

	public SlimeUIElement(string name, GameObject ListButton, Texture2D texture, int cost, string extraLabel) {
		this.name = name;
		this.cost = cost;
		this.ListButton = ListButton;
		this.ListButton.name = name;
		this.texture = texture;
		this.ListButton.GetComponent<RawImage>().texture = texture; 

		LockedPanel = ListButton.FindDeepChild ("LockedPanel");
		AvailablePanel = ListButton.FindDeepChild ("AvailablePanel");
		DeleteButton = ListButton.FindDeepChild ("DeleteButton");
		NewPanel = ListButton.FindDeepChild ("NewPanel");

		// The label is Slimer.GetSlimeLabel plus extraLabel. Its background is hidden when the
		// result is empty, and the text passes through NBidi for right-to-left display.
		label = Slimer.GetSlimeLabel (name);

		if (!string.IsNullOrEmpty (extraLabel)) label += extraLabel;

		GameObject labelBackground = ListButton.FindDeepChild ("LabelBackground");
		
		labelBackground.SetActive (label.Length > 0);
		var labelText = ListButton.FindDeepChild ("SlimeLabel").GetComponent<Text> ();
		labelText.text = NBidi.NBidi.LogicalToVisual(label);

		CreditSlider = LockedPanel.transform.FindDeepChild("CreditSlider").GetComponent<Slider>();
		LockedPanel.transform.FindDeepChild("PriceText").GetComponent<Text>().text = Slimer.FormatCredit(cost);
		AvailablePanel.transform.FindDeepChild("PriceText").GetComponent<Text>().text = Slimer.FormatCredit(cost);
	}

	/// <summary>
	/// -1 while the key is absent (not purchased), 0 after Purchase, then one more for each Use.
	/// </summary>
	int UsageValue { get { return PlayerPrefs.GetInt("SlimePurchase-"+name, -1); } }

	/// <summary>
	/// Free slimes count as purchased without any stored key.
	/// </summary>
	public bool IsPurchased { get { return cost == 0 || UsageValue >= 0; } }

	public bool IsAvailable(int credits) { return (!IsPurchased && cost<=credits); }

	/// <summary>
	/// New means bought but never used, with a stored count of exactly 0; free slimes are never
	/// new.
	/// </summary>
	public bool IsNew { get { return cost > 0 && UsageValue == 0; } }

	public void Purchase() {
		// Writes only when not yet purchased, so a repeat purchase does not reset the usage count.
		if (!IsPurchased) PlayerPrefs.SetInt("SlimePurchase-"+name,0);
	}

	public void Use() {
		// Does nothing for an unpurchased slime; for a free slime with no key, the -1 default
		// becomes 0 on first use.
		if (IsPurchased) PlayerPrefs.SetInt("SlimePurchase-"+name, UsageValue+1);
	}

	/// <summary>
	/// Each Add*Action appends a listener, so calling one twice registers the action twice.
	/// </summary>
	public void AddSelectAction(UnityAction action) {
		ListButton.GetComponent<Button>().onClick.AddListener(action);
	}

	public void AddAvailableAction(UnityAction action) {
		AvailablePanel.GetComponent<Button>().onClick.AddListener(action);
	}

	public void AddLockedAction(UnityAction action) {
		LockedPanel.GetComponent<Button>().onClick.AddListener(action);
	}

	public void AddDeleteAction(UnityAction action) {
		DeleteButton.GetComponent<Button>().onClick.AddListener(action);
	}

	public void SetDeletionAllowed(bool isAllowed) {
		DeleteButton.SetActive(isAllowed);
	}

	/// <summary>
	/// A purchased slime hides both panels. Otherwise the locked panel shows while cost exceeds
	/// credits, with the slider at credits/cost (30 of 120 gives 0.25); cost is above zero there
	/// because a free slime counts as purchased.
	/// </summary>
	public void SetDisplay(int credits) {
		NewPanel.SetActive (IsNew);
		if (IsPurchased) {
			LockedPanel.SetActive (false);
			AvailablePanel.SetActive (false);
		} else if (cost > credits) {
			LockedPanel.SetActive (true);
			AvailablePanel.SetActive (false);
			CreditSlider.value = (float)credits / cost;
		} else {
			LockedPanel.SetActive (false);
			AvailablePanel.SetActive (true);
		}
	}
}
