/*
 * Base for projectiles: it holds the target, the shooter, the hit info, the range and the lifetime
 * behind overridable properties, and each subclass must supply setSpeed.
 */
using System;
using UnityEngine;

public abstract class Projectile : MonoBehaviour
{
	protected float initialRange = 0;
	protected float range = 0;
	[HideInInspector]
	protected Transform target;

	[HideInInspector]
	public Shooter shooter;

	[HideInInspector]
	public RaycastHit hitInfo;
	protected float lifeTime = 0;

	public virtual Transform Target {
		get {
			return target;
		}
		set {
			target = value;
		}
	}

	public virtual float Range
	{
		get { return range; }
		// Setting Range also resets initialRange, while writing the range field directly changes
		// only the current value.
		set { range = value; initialRange = value; }
	}

	public virtual float LifeTime {
		get {
			return lifeTime;
		}
		set {
			lifeTime = value;
		}
	}

	public virtual Shooter Shooter {
		get {
			return shooter;
		}
		set {
			shooter = value;
		}
	}

	public abstract void setSpeed(float speed);

}
