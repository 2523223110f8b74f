/*
 * Describes one movement clip and the local velocity it stands for. Init flattens that velocity
 * and caches its speed and horizontal heading in degrees.
 */
using UnityEngine;

[System.Serializable]
public class MecanimMoveAnimationNew
{
	public AnimationClip clip;
	public string clipCallBoolean;
	public Vector3 velocity;
	public float relativePreference = 1f;
	
	public float Weight { get; set; }
	public bool CurrentBest { get; set; }
	public float Speed { get; set; }
	public float Angle { get; set; }

	public void Init()
	{
		velocity.y = 0f;
		Speed = velocity.magnitude;
		Angle = PlayerAnimatorControlNew.HorizontalAngle(velocity);
	}
}
