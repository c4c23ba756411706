// Stand-in for Unity's UI, events, event system and analytics service (UnityEngine.UI,
// UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.Analytics): only the members the game
// calls. Analytics is a service: its events are printed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events {
	public delegate void UnityAction();

	public class UnityEvent {
		readonly List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction action) => listeners.Add(action);
		public void RemoveAllListeners() => listeners.Clear();
		public void Invoke() { foreach (var l in listeners.ToList()) l(); }
	}
}

namespace UnityEngine.EventSystems {
	public class EventSystem { }
}

namespace UnityEngine.UI {
	public class Slider : Behaviour {
		float v;
		public float value { get => v; set => v = Mathf.Clamp(value, 0, 1); }
	}

	public class Button : Behaviour {
		public Events.UnityEvent onClick = new Events.UnityEvent();
		public bool interactable = true;
	}

	public class Image : Behaviour {
		public Color color = Color.white;
	}

	public class RawImage : Behaviour {
		public Texture texture;
	}

	public class Text : Behaviour {
		public string text = "";
	}
}

namespace UnityEngine.Analytics {
	public static class Analytics {
		public static void CustomEvent(string name, IDictionary<string, object> data) =>
			Debug.Log("Analytics " + name + ": " + string.Join(", ", data.Select(d => d.Key + "=" + d.Value)));
	}
}
