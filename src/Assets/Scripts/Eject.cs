/*
 * On start, turns on gravity and gives the rigidbody a one-off push and spin. In the editor, draws
 * the push direction as a red gizmo line.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Eject : MonoBehaviour
{
	public Vector3 force;
	public Vector3 torque;

	private void Start()
	{
		GetComponent<Rigidbody>().useGravity = true;
		GetComponent<Rigidbody>().AddForce(force);
		GetComponent<Rigidbody>().AddTorque(torque);
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.position, transform.position + force.normalized);
	}
}
