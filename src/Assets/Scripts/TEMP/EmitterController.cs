using UnityEngine;

// An object for controlling the emitting of a particle system.
public class EmitterController : MonoBehaviour
{
		public float activeStartTime = 0.0f;//Time when the module was activated.
	/// <summary>
	/// -1 means not yet activated. Start resets both values.
	/// </summary>
	public float timeActive = -1.0f;

	public ParticleSystem controlledEmitter;//The particle emitter the module should control.
	
	public float lightIntensityMin = 0.1f;
	public float lightIntensityMax = 2.0f;
		
	
	void Start()
		{
		activeStartTime = 0.0f;	
		timeActive = -1.0f;	
		}
	
	void Update()
	{	
	}
		
	
	//Helper method for setting up the emitter from the outside.
		//  Param:
		//   pos - Posion of the emitters instance.
		//   rot - Initial rotation of emitter.
		//   timeActive - The Duration of the explosion.
		public void setEmitter(Vector3 pos, Quaternion rot, float timeActive)
		{
				//Set the position and rotation for the created particle.
				controlledEmitter.transform.position = pos;
				controlledEmitter.transform.rotation = rot;
		
				// Integer Random.Range excludes its maximum, so 3 to 5 particles are emitted.
				controlledEmitter.Emit(Random.Range(3, 6));
				
				activeStartTime = Time.time;
				this.timeActive = timeActive;		
		}
	
}
