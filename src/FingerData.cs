/*
 * Holds one finger's averaged local movement delta, starting at zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;

class FingerData {
	public Vector3 averageLocalDelta;

	public FingerData() {
		averageLocalDelta = Vector3.zero;
	}	
}
