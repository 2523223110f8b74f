using UnityEngine;

/// <summary>
/// Follows the target soldier with smoothing and survives scene loads.
/// </summary>
public class CameraController : ElriNex.Singleton<CameraController>
{
    // Use this for initialization
    void Start()
    {
        DontDestroyOnLoad(transform.gameObject);
    }

    enum CameraMode
    {
        Original, // Smooth follow
        Asymmetric  // Make the snap back faster if object is moving in direction of camera
    }

    // A reference so the camera knows where to focus
    public Camera controlledCamera;
    Transform cameraTransform;

    // Reference so we can calculate velocity
    Transform target;
    public Transform Target
    {
        get { return target; }
        set
        {
            // Resets velocity tracking so the first sample after a target change doesn't see a
            // jump from the old target's position.
            target = value;
            if (value != null)
            {
                // Update and FixedUpdate call IsDead on this, so any target must carry a
                // FenvizoSoldier.
                targetSoldier = target.GetComponent<FenvizoSoldier>();
                if (targetSoldier == null)
                    Debug.LogError("CameraController: target does not have FenvizoSoldier component!");

                lastTargetPos = target.transform.position;
                targetVelocity = Vector3.zero;
            }
        }
    }
    FenvizoSoldier targetSoldier;

    // Behavior customisation
    CameraMode mode = CameraMode.Asymmetric;
    public float cameraSmoothing = 0.5f;

    // Floaty feeling because the camera looks ahead of the character
    public float cameraPreview = 2f;

    // Configuration

    // Rotated about x axis
    Quaternion initCameraRotation = new Quaternion(0.6f, 0, 0, 0.8f);
    public Vector3 initOffsetToTarget;

    public Vector3 offsetToTargetHigh = new Vector3(0, 0f, -2f);
    public Vector3 offsetToTargetLow = new Vector3(0, 0f, -4f);

    public float heightLimitHigh = 21.1f;
    public float heightLimitLow = 15f;

    Vector3 cameraVelocity = Vector3.zero;
    Vector3 cameraAngularVelocity = Vector3.zero;

    void OnLevelWasLoaded()
    {
        // Camera.main belongs to the loaded scene, so it is fetched again after each load; the
        // camera then snaps to the target instead of gliding from an old position.
        controlledCamera = Camera.main;
        if (controlledCamera != null)
        {
            cameraTransform = controlledCamera.transform;
            if (target != null && target.gameObject.activeInHierarchy)
            {
                Vector3 initCameraPosition = target.position + initOffsetToTarget;
                cameraTransform.position = initCameraPosition;
                cameraTransform.rotation = initCameraRotation;
            }
        }
    }

    // Other values
    Vector3 lastTargetPos = Vector3.zero;
    Vector3 targetVelocity = Vector3.zero;

    void FixedUpdate()
    {
        if (target == null || controlledCamera == null)
            return;

        // While the target is dead the camera and the velocity sample stay frozen.
        if (targetSoldier.IsDead())
            return;

        // Guards the division below against a zero time step.
        if (Time.deltaTime > 0)
        {
            targetVelocity = (target.transform.position - lastTargetPos) / Time.deltaTime;
            lastTargetPos = target.transform.position;
        }
    }

    void Update()
    {
        if (target == null || controlledCamera == null)
            return;

        if (targetSoldier.IsDead())
            return;

        // Calculate the new target position for the camera
        // based on target rotation 
        // and move the camera one step in that direction

        switch (mode)
        {
            case CameraMode.Original:
                AdjustCameraOriginal();
                break;

            case CameraMode.Asymmetric:
                AdjustCameraAsymmetric();
                break;
        }
    }

    void AdjustCameraOriginal()
    {
        Vector3 targetForwardDirection = target.TransformDirection(Vector3.forward);

        Vector3 cameraTarget = target.position
                                       + initOffsetToTarget
                                       + targetForwardDirection * cameraPreview;                               

        // cameraVelocity must persist between calls for SmoothDamp; cameraSmoothing is roughly the
        // time to catch up.
        cameraTransform.position = Vector3.SmoothDamp(cameraTransform.position, cameraTarget, ref cameraVelocity, cameraSmoothing);
    }

    void AdjustCameraAsymmetric()
    {     
        Vector3 targetForwardDirection = target.TransformDirection(Vector3.forward);
       
        // The velocity term leads the target; moving at 5 units/s shifts the aim 2 units ahead.
        Vector3 cameraTarget = target.position
                                       + initOffsetToTarget
                                       + targetForwardDirection * cameraPreview
                                       + targetVelocity / 2.5f;

        //adjust a little when moving
        if (targetForwardDirection.z < 0)
        {
            //le moving backwards
        }
        else
        {
            //origin was marked on terrain negative. A positive z-direction means looking back to target-soldier origin.
            //smaller value means getting backwards to camera starting position
            cameraTarget.z += targetForwardDirection.z * 2f;
        }

        // Sideways shift is asymmetric: facing fully +x adds 4 units, fully -x subtracts 3.
        if (targetForwardDirection.x > 0)
        {
            //lost contact when moving forwards from left
            cameraTarget.x += 4 * targetForwardDirection.x;
        }
        else
        {
            //saw too much when moving backwards from right
            cameraTarget.x += 3 * targetForwardDirection.x;
        }

        cameraTransform.position = Vector3.SmoothDamp(cameraTransform.position, cameraTarget, ref cameraVelocity, cameraSmoothing);
        // Rotation is forced back to the fixed angle every frame.
        cameraTransform.rotation = initCameraRotation;
    }
}
