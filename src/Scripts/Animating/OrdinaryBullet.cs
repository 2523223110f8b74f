using UnityEngine;

// A bullet that flies straight ahead. Each frame it raycasts the stretch it is about to fly; the first collider on it is hit:
// a soldier takes the damage with the shooter as the damager, anything else throws sparks. Explosive bullets blow up where they stop.
public class OrdinaryBullet : Projectile
{
	public static EmitterController sparkEmitterController;

	public float speed = 80f;
	public float damage = 20f;
	public float woundsDamage = 0f;
	public float faintDamage = 0f;
	public ExplosionAffector explosionPrefab;

	public override void setSpeed(float speed)
	{
		this.speed = speed;
	}

	void Update()
	{
		float step = Mathf.Min(speed * Time.deltaTime, range);
		int layerMask = ~((1 << LayerMask.NameToLayer("SoldierWalkthruPreventLayer")) |
						  (1 << LayerMask.NameToLayer("LiveSoldierPassthruPreventLayer")) |
						  (1 << LayerMask.NameToLayer("Ignore Raycast")));

		if (Physics.Raycast(transform.position, transform.forward, out hitInfo, step, layerMask))
		{
			Health health = hitInfo.transform.GetComponent<Health>();
			if (health != null)
			{
				health.OnDamage(damage, woundsDamage, faintDamage, transform.forward, shooter.gameObject);
			}
			else if (sparkEmitterController != null)
			{
				sparkEmitterController.setEmitter(hitInfo.point, transform.rotation, 0.1f);
			}

			Stop(hitInfo.point);
			return;
		}

		transform.position += transform.forward * step;
		range -= step;
		lifeTime += Time.deltaTime;

		if (range <= 0)
		{
			Stop(transform.position);
		}
	}

	void Stop(Vector3 position)
	{
		if (explosionPrefab != null)
		{
			ExplosionAffector explosion = Instantiate(explosionPrefab, position, Quaternion.identity) as ExplosionAffector;
			explosion.shooter = shooter;
		}

		Destroy(gameObject);
	}
}
