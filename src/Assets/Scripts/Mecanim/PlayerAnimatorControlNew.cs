/*
 * Drives a soldier's Animator from its parent rigidbody's velocity. Update picks idle below
 * minWalkSpeed; otherwise it picks the move clip whose velocity is nearest the local velocity,
 * keeping only the lastAnimationCall bool set. LateUpdate then twists the pelvis toward the real
 * travel direction and counter-rotates the spine, so the legs follow movement while the upper body
 * keeps its facing. Animation runs only while visible: Awake starts it disabled, visibility events
 * toggle it, and OnDeath stops it for good.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerAnimatorControlNew : MonoBehaviour
{
    public string lastAnimationCall;
    public Transform rootBone;
    public Transform upperBodyBone;
    public string idleCall;
    public float maxIdleSpeed = 0.5f;
    public float minWalkSpeed = 2f;    
    public MecanimMoveAnimationNew[] moveAnimations;
	public AnimationClip idleAnimation;
    
    private Animator _ourAnimator;
	private Rigidbody _rigid;
	private SignalSender footstepSignals;
    private string faintCall = "GoFainted";
	private FenvizoSoldier _ourSoldier;
	private Transform _rootBone;
	private Transform _upperBodyBone;
	/// <summary>
	/// Set by OnDeath so that OnBecameVisible can no longer restart animation.
	/// </summary>
	private bool died;
	/// <summary>
	/// While idle, lowerBodyForward is the legs' current facing and lowerBodyForwardTarget is the
	/// facing they turn toward.
	/// </summary>
	private Vector3 lowerBodyForwardTarget = Vector3.forward;
	private Vector3 lowerBodyForward = Vector3.forward;
	/// <summary>
	/// Pelvis yaw offset in degrees from the body's forward, applied to the bones in every
	/// LateUpdate.
	/// </summary>
	private float lowerBodyDeltaAngle;
	private float idleWeight = 0f;
	private MecanimMoveAnimationNew bestAnimation;
	private float lastFootstepTime;
	private float lastAnimTime;

	private Animator OurAnimator
	{
		get
		{
			if (_ourAnimator == null)
			{
				_ourAnimator = gameObject.GetComponent<Animator>();
			}
			return _ourAnimator;
		}
	}

	private Rigidbody Rigid
	{
		get
		{
			if (_rigid == null)
			{
				// The rigidbody and the soldier are read from the parent object, so this component
				// must sit on a child of it.
				_rigid = transform.parent.gameObject.GetComponent<Rigidbody>();
			}
			return _rigid;
		}
	}
	
	private FenvizoSoldier OurSoldier
	{
		get
		{ 
			if (_ourSoldier == null)
			{
				_ourSoldier = transform.parent.gameObject.GetComponent<FenvizoSoldier>();
			}
			return _ourSoldier;
		}
	}	
	
	private Transform RootBone
	{
		get
		{
			if (_rootBone == null)
			{
				_rootBone = transform.Find("Bip01/Bip01 Pelvis");
			}
			return _rootBone;
		}
	}

	private Transform UpperBodyBone
	{
		get
		{
			if (_upperBodyBone == null)
			{
				_upperBodyBone = transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine");
			}
			return _upperBodyBone;
		}
	}

	/// <summary>
	/// Lookups are cached on first use. A clip absent from moveAnimations is not cached, so it is
	/// logged on every lookup and returns null.
	/// </summary>
	private Dictionary<AnimationClip, MecanimMoveAnimationNew> _clipToMoveAnimation = new Dictionary<AnimationClip, MecanimMoveAnimationNew>();
	private MecanimMoveAnimationNew GetMoveAnimation(AnimationClip clip)
	{
		if (!_clipToMoveAnimation.ContainsKey(clip))
		{
			for (int i = 0; i < moveAnimations.Length; i++)
			{
				if (moveAnimations[i].clip == clip)
				{
					_clipToMoveAnimation[clip] = moveAnimations[i];
					return moveAnimations[i];	
				}
			}
			Debug.LogError("PlayerAnimatorControlNew::GetMoveAnimation - could not find animation for clip " + clip.name);
			return null;
		}
		return _clipToMoveAnimation[clip];
	}
	
	/// <summary>
	/// Stops the animator and this component, and sets died so that visibility changes cannot bring
	/// them back.
	/// </summary>
	private void OnDeath()
	{
		OurAnimator.enabled = false;
		this.enabled = false;
		died = true;
	}
	
	/// <summary>
	/// Init zeroes each clip's vertical velocity before Update compares clips against the flattened
	/// local velocity. The animator stays off until OnBecameVisible.
	/// </summary>
	private void Awake()
	{
		lastAnimationCall = idleCall;
		foreach (var mov in moveAnimations)
		{
			mov.Init();
		}
		OurAnimator.enabled = false;
		this.enabled = false;
		lastAnimationCall = idleCall;
	}
	
	/// <summary>
	/// Clears every state bool, so that setting one afterwards leaves exactly one active.
	/// </summary>
	private void DisableClipcalls()
	{
		OurAnimator.SetBool(idleCall, false);
		for (int i = 0; i < moveAnimations.Length; i++)
		{
			var aniInfo = moveAnimations[i];
			OurAnimator.SetBool(aniInfo.clipCallBoolean, false);
		}
	}
	
	/// <summary>
	/// Unless dead, restores the last requested state. Awake and OnBecameInvisible both leave that
	/// state at idleCall.
	/// </summary>
	private void OnBecameVisible()
	{
		if (!died)
		{
			this.enabled = true;
			OurAnimator.enabled = true;
			DisableClipcalls();
			OurAnimator.SetBool(lastAnimationCall, true);
		}
	}
	
	private void OnBecameInvisible()
	{
		this.enabled = false;
		OurAnimator.enabled = false;
		lastAnimationCall = idleCall;
	}
	
	private void OnEnable()
	{
		DisableClipcalls();
		OurAnimator.SetBool(lastAnimationCall, true);
	}
	
	private void Update()
	{
		if (Time.timeScale == 0)
		{
			return;
		}
		// Compares squared lengths; with minWalkSpeed 2, any sqrMagnitude under 4 (speed under 2)
		// counts as idle.
		if (Rigid.velocity.sqrMagnitude < Mathf.Pow(minWalkSpeed, 2f))
		{
			if (lastAnimationCall != idleCall)
			{
				OurAnimator.SetBool(lastAnimationCall, false);
				OurAnimator.SetBool(idleCall, true);
				lastAnimationCall = idleCall;
			}
		}
		else
		{
			// Converts the velocity to body-local space and flattens it to match the clips'
			// y-zeroed velocities. For example, walking backwards at 3 gives (0,0,-3), which picks
			// the clip whose velocity is nearest that.
			var localVelocity = Rigid.transform.InverseTransformDirection(Rigid.velocity);
			localVelocity.y = 0;
			float bestDist = Mathf.Infinity;
			foreach (var animation in moveAnimations)
			{
				float dist = (localVelocity - animation.velocity).magnitude;
				if (dist < bestDist)
				{
					bestAnimation = animation;
					bestDist = dist;
				}
			}
			// Only switches when the choice changes, clearing the old bool before setting the new
			// one.
			if (bestAnimation.clipCallBoolean != lastAnimationCall)
			{	
				OurAnimator.SetBool(lastAnimationCall,false);
				OurAnimator.SetBool(bestAnimation.clipCallBoolean,true);
				lastAnimationCall = bestAnimation.clipCallBoolean;
			}
		}
	}
	
	private void LateUpdate ()
    {
		if (Time.timeScale == 0)
		{
			return;
		}
		Vector3 currentVelocity = Vector3.zero;
		if (lastAnimationCall != idleCall)
		{
			// Sums the velocities of the layer-0 clips now playing, weighted by blend weight and
			// skipping idle and zero-weight clips. The result estimates the direction the
			// animation itself shows.
			AnimatorClipInfo[] runningAnimations = OurAnimator.GetCurrentAnimatorClipInfo(0);
            for (int i = 0; i < runningAnimations.Length; ++i)
            {
                if (runningAnimations[i].weight == 0f ||
					runningAnimations[i].clip == idleAnimation)
				{
					continue;
				}
                MecanimMoveAnimationNew running = GetMoveAnimation(runningAnimations[i].clip);
                currentVelocity += running.velocity * runningAnimations[i].weight;
            }			

			// Takes the yaw from the animated direction (rotated into world space) to the real
			// velocity, then eases toward it. For example, a forward-walking clip while moving 30°
			// to the right turns the pelvis by about 30°.
			float targetDeltaAngle =  Mathf.DeltaAngle(HorizontalAngle(Rigid.transform.rotation * currentVelocity),HorizontalAngle(Rigid.velocity));
			lowerBodyDeltaAngle = Mathf.LerpAngle(lowerBodyDeltaAngle,targetDeltaAngle,Time.deltaTime * 10f);
			
			//				Set forward to faced direction
			lowerBodyForwardTarget = Rigid.transform.forward;
			lowerBodyForward = Quaternion.Euler(0,lowerBodyDeltaAngle,0) * lowerBodyForwardTarget;
		}
		else
		{
			// While idle, the legs turn toward their target at up to 520° per second. The target
			// is reset to the body's forward only once the legs lag by more than 80°, so small
			// body turns leave the feet planted.
			lowerBodyForward = Vector3.RotateTowards(lowerBodyForward,lowerBodyForwardTarget,Time.deltaTime * 520f * Mathf.Deg2Rad,1f);
			lowerBodyDeltaAngle = Mathf.DeltaAngle(HorizontalAngle(Rigid.transform.forward),HorizontalAngle(lowerBodyForward));
			if (Mathf.Abs(lowerBodyDeltaAngle) > 80f)
			{
				lowerBodyForwardTarget = Rigid.transform.forward;	
			} else
			{}
		}
		// Rotating the pelvis by the offset and the spine by its inverse keeps the upper body's
		// world facing. This runs in LateUpdate so it lands on top of the pose the Animator set
		// this frame.
		Quaternion lowerBodyDelta = Quaternion.Euler(0,lowerBodyDeltaAngle,0);
		RootBone.rotation = lowerBodyDelta * RootBone.rotation;
		UpperBodyBone.rotation = Quaternion.Inverse(lowerBodyDelta ) * UpperBodyBone.rotation;
	}
	
	/// <summary>
	/// Returns the heading about y in degrees: 0 along +z, positive toward +x. For example, (1,0,1)
	/// gives 45.
	/// </summary>
	public static float HorizontalAngle (Vector3 direction) {
		return Mathf.Atan2 (direction.x, direction.z) * Mathf.Rad2Deg;
	}
}
