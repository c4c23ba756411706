/*
 * Per-point data for a Verlet-style simulation: each VectorData carries fixed flags, velocity,
 * bubble links and a list of constraints.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores only the other point's index; the VectorData whose list holds it is the constraint's
/// other end.
/// </summary>
public class Constraint {
	public int i;
	public float restDistance;
	public float strength;

	public bool isActive = true;

	public Constraint(int i, float restDistance, float strength) {
		this.i = i;
		this.restDistance = restDistance;
		this.strength = strength;
	}	
}

public class VectorData {
	public bool isPermanentlyFixed;
	public bool isCurrentlyFixed;
	public bool isLastFixed;
	public bool isFlipped = false;
	public bool isBubble = false;
	public List<int> childBubbles;

	public bool isTorn = false;

	public Vector3 velocity;

	public List<Constraint> constraints;

	public VectorData(bool isFixed) {
		isPermanentlyFixed = isFixed;
		constraints = new List<Constraint>();
	}

	public void AddConstraint(int i, float restDistance, float strength) {
		constraints.Add (new Constraint(i, restDistance, strength));
	}
}
