using UnityEngine;

// Where a soldier wants to go and to look. The player's input controller or the soldier's AI sets these; a motor carries them out.
public class MovementMotor : MonoBehaviour
{
	/// <summary>
	/// Set by controllers at runtime and hidden from the Inspector.
	/// </summary>
	[HideInInspector]
	public Vector3 movementDirection;
	[HideInInspector]
	public Vector3 facingDirection;
	[HideInInspector]
	public bool adjustFacingDirection;	// the facing direction is an exact aim (mouse turning): turn to it at once
}
