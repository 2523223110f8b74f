/*
 * Moves the main camera over the map at a fixed height. It snaps above the selected unit on
 * enable, eases toward a target set by SetTarget, or jumps to a point set by FocusOnPoint on every
 * frame. Every Update ends by clamping the camera so the visible ground does not extend past the
 * map's edges. lastCameraPosition ties these parts together: it restores the view on re-enable and
 * gives GetLastCameraMovement the camera's movement since it was recorded.
 */
using UnityEngine;
using ElriNex;

/// <summary>
/// Used to control the camera over the map. "Focuses" smoothly.
/// </summary>
public class MapCameraController : Singleton<MapCameraController>
{
	
	public Camera controlledCamera;
	
	public float cameraHeight = 80.0f;
	public float cameraSmoothing = 0.1f;
	public Transform target; //camera follows this target
	private StrategicInputController inputController; //camera focuses on selected units
	private Transform cameraTransform;
	/// <summary>
	/// Velocity state for SmoothDamp, reset to zero whenever focusing ends so the next focus starts
	/// from rest.
	/// </summary>
	public Vector3 cameraVelocity = Vector3.zero;

	private float focusingStartTime = 0;
	public bool focusingOnTarget = false; //focuses on the selected unit
	
	public bool focusingOnPoint = false;
	public Vector3 focusingPoint;

	/// <summary>
	/// Stays null until a position is first recorded, so OnEnable skips the restore and
	/// GetLastCameraMovement returns zero until then.
	/// </summary>
	private Vector3? lastCameraPosition = null;

	void Awake( )
	{
		controlledCamera = Camera.main;
		cameraTransform = controlledCamera.transform;
	}

	
	// Use this for initialization
	void Start ( ) 
	{
		inputController = Dir.sic;
	}
	
	void OnEnable()
	{
		controlledCamera = Camera.main;
		cameraTransform = controlledCamera.transform;

		if(lastCameraPosition != null)
			cameraTransform.position = lastCameraPosition.Value;

		FocusOnInputControllerTarget ();
	}
	
	/// <summary>
	/// Places the camera straight above the selected unit at cameraHeight without smoothing and
	/// makes that unit the follow target. It leaves focusingOnTarget unchanged, so Update does not
	/// move the camera toward the unit until SetTarget is called.
	/// </summary>
	public void FocusOnInputControllerTarget()
	{
		if(cameraTransform == null)
		{
			controlledCamera = Camera.main;
			cameraTransform = controlledCamera.transform;
		}

		// OnEnable calls this before Start has run, so the input controller is fetched here while
		// it is still null.
		if(inputController == null){
			inputController = Dir.sic;
		}

		
		if(inputController.Target != null)
		{
			Vector3 cameraPos = inputController.Target.transform.position;
			cameraPos.y = cameraHeight;
			cameraTransform.position = cameraPos;
			lastCameraPosition = cameraPos;
			target = inputController.Target.transform;
		}
		
		CheckCameraLimits ();
	}
	
	public void SetTarget(Transform target)
	{
		this.target = target;
		this.focusingOnTarget = true;
		// The start time lets Update skip the stall check during the first 0.1 seconds, when
		// SmoothDamp movement can still be tiny.
		this.focusingStartTime = Time.time;
	}
	
	public void FocusOnPoint(Vector3 targetPos)
	{
		focusingOnPoint = true;
		focusingPoint = targetPos;
		// The point is forced to cameraHeight so the per-frame jump keeps the camera's altitude.
		focusingPoint.y = cameraHeight;
	}
	
	public void SetFocusOnPointOff()
	{
		focusingOnPoint = false;
	}
	// Update is called once per frame
	void Update () 
	{
		if(target != null && focusingOnTarget){
			Vector3 point = target.position;
			point.y = cameraHeight;


			var distance = (cameraTransform.position - point).magnitude;
			// Focus ends either when the camera is within 0.1 units of the point above the target,
			// or when it moves less than 0.05 units in a frame after 0.1 seconds of focusing. The
			// second case covers a target near the map edge, where the limit clamp keeps pushing
			// the camera back.
			if(distance > 0.1f){
				cameraTransform.position = Vector3.SmoothDamp(cameraTransform.position, point, ref cameraVelocity, cameraSmoothing);
				CheckCameraLimits ();
				
				if(lastCameraPosition != null){
					var movement = (cameraTransform.position - lastCameraPosition.Value);
					float moveDistance = movement.magnitude;
					
					if(moveDistance < 0.05f && Time.time - focusingStartTime > 0.10f)
					{
						focusingOnTarget = false;
						cameraVelocity = Vector3.zero;
					}
				}
				
				// Recorded after the move and the clamp, so the next frame's stall check compares
				// one frame's final position with the next.
				lastCameraPosition = cameraTransform.position;
			}else{
				focusingOnTarget = false;
				cameraVelocity = Vector3.zero;
			}
		}else if(focusingOnPoint){
			// Saved before the jump so GetLastCameraMovement reports the size of the jump.
			lastCameraPosition = cameraTransform.position;
			cameraTransform.position = focusingPoint;
		}else{
			cameraVelocity = Vector3.zero;
		}
		// Runs every frame in all three branches, so a camera position changed elsewhere is also
		// pulled back inside the map.
		CheckCameraLimits ();
	}

	public Vector3 GetLastCameraMovement()
	{
		if(this.lastCameraPosition == null)
			return Vector3.zero;
		
		return (cameraTransform.position - lastCameraPosition.Value);
	}
	
	public void CheckCameraLimits()
	{
		Plane mapPlane = new Plane(Vector3.up, Vector3.zero);
		// Edge midpoints are the map's position offset by the MapCube collider's half-size on x
		// and z; for example, a centre x of 0 and an extent of 50 give edges at -50 and 50.
		Vector3 mapTableExtents = Dir.map.transform.Find("MapCube").GetComponent<Collider>().bounds.extents;
		Vector3 mapTableCenter = Dir.map.transform.position;
		
		Vector3 mapTableLeftMidPoint = mapTableCenter;
		mapTableLeftMidPoint.x -= mapTableExtents.x;
		
		Vector3 mapTableRightMidPoint = mapTableCenter;
		mapTableRightMidPoint.x += mapTableExtents.x;
		
		Vector3 mapTableTopMidPoint = mapTableCenter;		
		mapTableTopMidPoint.z += mapTableExtents.z;
		
		Vector3 mapTableBottomMidPoint = mapTableCenter;		
		mapTableBottomMidPoint.z -= mapTableExtents.z;
		
		Vector3 mapLeftMidScreenPos = controlledCamera.WorldToScreenPoint(mapTableLeftMidPoint);
		// A map left edge right of the screen's left border means ground beyond the map is
		// visible. The camera then shifts by the gap between the ground under the screen's
		// left-middle pixel and that edge: a hit at x -60 against an edge at -50 moves it +10. The
		// other three sides work the same way.
		if(mapLeftMidScreenPos.x > 0){
			Vector3 cameraLeftMidPos = ScreenPointToWorldPointOnPlane (new Vector3(0, Screen.height/2, 0), mapPlane, Camera.main);
			if(cameraLeftMidPos.x < mapTableLeftMidPoint.x){
				cameraTransform.Translate(new Vector3(mapTableLeftMidPoint.x - cameraLeftMidPos.x, 0, 0));
			}
		}
		
		Vector3 mapRightMidScreenPos = controlledCamera.WorldToScreenPoint(mapTableRightMidPoint);
		if(mapRightMidScreenPos.x < Screen.width){
			Vector3 cameraRightMidPos = ScreenPointToWorldPointOnPlane (new Vector3(Screen.width, Screen.height/2, 0), mapPlane, Camera.main);
			if(cameraRightMidPos.x > mapTableRightMidPoint.x){
				cameraTransform.Translate(new Vector3(mapTableRightMidPoint.x - cameraRightMidPos.x, 0, 0));
			}
		}
		
		Vector3 mapTopMidScreenPos = controlledCamera.WorldToScreenPoint(mapTableTopMidPoint);
		if(mapTopMidScreenPos.y < Screen.height){
			Vector3 cameraTopMidPos = ScreenPointToWorldPointOnPlane (new Vector3(Screen.width/2, Screen.height, 0), mapPlane, Camera.main);
			if(cameraTopMidPos.z > mapTableTopMidPoint.z){
				// Translate uses the camera's local axes, so this local y shift moves along world
				// z only while the camera looks straight down with its up toward +z.
				cameraTransform.Translate(new Vector3(0,mapTableTopMidPoint.z - cameraTopMidPos.z, 0));
			}
		}
		
		Vector3 mapBottomMidScreenPos = controlledCamera.WorldToScreenPoint(mapTableBottomMidPoint);
		if(mapBottomMidScreenPos.y > 0){
			Vector3 cameraBottomMidPos = ScreenPointToWorldPointOnPlane (new Vector3(Screen.width/2, 0, 0), mapPlane, Camera.main);
			if(cameraBottomMidPos.z < mapTableBottomMidPoint.z){
				cameraTransform.Translate(new Vector3(0,mapTableBottomMidPoint.z - cameraBottomMidPos.z, 0));
			}
		}
	}

	/// <summary>
	/// Casts a ray through a screen pixel and returns where that ray meets the plane.
	/// </summary>
	public static Vector3 ScreenPointToWorldPointOnPlane(Vector3 screenPoint, Plane plane, Camera camera){
		var ray = camera.ScreenPointToRay (screenPoint);
		return PlaneRayIntersection (plane, ray);
	}
	
	public static Vector3 PlaneRayIntersection(Plane plane, Ray ray) {
		float dist;
		plane.Raycast(ray, out dist);
		return ray.GetPoint(dist);
	}
}
