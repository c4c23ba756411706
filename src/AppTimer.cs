using System.Collections.Generic;
using UnityEngine;

public enum TimerSection { challengeTime }

// Times sections of the app from their start.
public class AppTimer {
	public static readonly AppTimer Instance = new AppTimer();

	readonly Dictionary<TimerSection, float> startTimes = new Dictionary<TimerSection, float>();

	public void Start(TimerSection section) {
		startTimes[section] = Time.time;
	}
}
