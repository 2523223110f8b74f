/*
 * Walking and knock-back are set as velocity on each physics step, the knock-back fades, and the
 * body turns toward the facing direction flattened onto the ground.
 */
using UnityEngine;

// Moves the soldier's rigidbody: walking along movementDirection plus knock-backs (externallyAddedVelocity) that die out, turning toward facingDirection.
[RequireComponent(typeof(Rigidbody))]
public class FreeMovementMotor : MovementMotor
{
	public float walkingSpeed = 5f;
	public float turningSmoothing = 0.3f;
	public float externalVelocityDamping = 8f;
	[HideInInspector]
	public Vector3 externallyAddedVelocity;

	void FixedUpdate()
	{
		Rigidbody body = GetComponent<Rigidbody>();

		Vector3 velocity = movementDirection * walkingSpeed + externallyAddedVelocity;
		// Keeps the body's own vertical speed, so gravity and falling still act.
		velocity.y = body.velocity.y;
		body.velocity = velocity;
		// With damping 8 and a 0.02 s step, the Lerp factor is 0.16, so each physics step removes
		// 16% of what is left of the knock-back.
		externallyAddedVelocity = Vector3.Lerp(externallyAddedVelocity, Vector3.zero, externalVelocityDamping * Time.deltaTime);

		Vector3 faceDir = facingDirection;
		faceDir.y = 0;
		if (faceDir != Vector3.zero)
		{
			Quaternion targetRotation = Quaternion.LookRotation(faceDir, Vector3.up);
			// adjustFacingDirection snaps straight to the target; otherwise each step turns 30% of
			// the remaining angle.
			transform.rotation = adjustFacingDirection ? targetRotation : Quaternion.Slerp(transform.rotation, targetRotation, turningSmoothing);
		}
	}
}
