using UnityEngine;

// Forwards TriggerEvents of the object this script is placed on to a target object.
public class ForwardOnTriggerEvents : MonoBehaviour
{
	public GameObject target;
	public bool forwardOnTriggerEnter = true;
	
	//Forwards OnTriggerEnter.
	void OnTriggerEnter(Collider collidingCollider)
	{
		// Forwards only when a target is set. DontRequireReceiver means a target without a handler
		// logs nothing.
		if(target && forwardOnTriggerEnter)
			target.SendMessage("OnTriggerEnter", collidingCollider, SendMessageOptions.DontRequireReceiver);
	}
}
