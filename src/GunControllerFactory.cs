/*
 * Adds weapon sway and aim-down-sights behaviour to a first-person gun. Update turns this frame's
 * mouse movement into a clamped target tilt, and FixedUpdate eases the gun's local rotation toward
 * it with SmoothDamp. Fast mouse moves therefore tilt the gun up to 7 degrees sideways and 6
 * degrees vertically, and it settles back when the mouse stops. While MouseLookScriptFactory
 * reports aiming, the sway is replaced by a level rotation, both cameras' field of view ease
 * toward narrower values and the weapon holder moves to the aiming position. Otherwise the field
 * of view eases back to 60 and the holder returns to its resting position.
 */
using UnityEngine;
using Photon.Pun;

public class GunControllerFactory : MonoBehaviour
{
    /// <summary>
    /// Sway limits in degrees: yaw follows horizontal mouse input and pitch follows vertical mouse
    /// input.
    /// </summary>
    private float gunYMinRotation = -7;
    private float gunYMaxRotaion = 7;
    private float gunXMinRotation = -6;
    private float gunXMaxRoataion = 6;
    [Header("Camera Related")]
    [SerializeField]
    private GameObject mainCamera;

    [SerializeField]
    MouseLookScriptFactory mouseLookScript;
    private float gunToCameraDiffrenceRotationX;
    private float gunToCameraDiffrenceRotationY;
    private float gunToCameraDiffrenceRotationZ;
    [SerializeField]
    private float smoothYRotationTime = 0.2f;
    [SerializeField]
    private float smoothXRotationTime = 0.1f;
    /// <summary>
    /// The current, velocity and target values keep SmoothDamp state between physics steps. The
    /// velocities must persist, or the easing would restart on every step.
    /// </summary>
    private float currentYRotation = 0;
    private float velocityYRotation = 0;
    private float wantedYRotaion = 0;
    private float currentXRotaion = 0;
    private float velocityXRotation = 0;
    private float wantedXRotation = 0;
    [Header("Aiming")]
    [SerializeField]
    private Vector3 notAimingPosition;
    [Header("Aiming")]
    [SerializeField]
    private Vector3 aimingPosition;
    /// <summary>
    /// Field-of-view targets in degrees. The main camera's aiming target is set in the inspector.
    /// </summary>
    private int wantedSecondCameraFieldOfViewAiming = 22;
    private int wantedSecondCameraFieldOfViewNotAiming = 60;
    [SerializeField]
    private float secondCameraAimingSmoothTime = 0.1f;
    [SerializeField]
    Camera secondCamera;
    [SerializeField]
    private int wantedMainCameraFieldOfViewAiming = 28;
    private int wantedMainCameraFieldOfViewNoAiming = 60;
    [SerializeField]
    private float mainCameraAimingSmoothTime = 0.1f;
    [SerializeField]
    private float aimingXSmoothTime = 0.1f;
    [SerializeField]
    private float aimingYSmoothTime = 0.1f;
    [SerializeField]
    private GameObject fpsCharacter;
    private float velocityOfSecondCameraFieldOfView = 0;
    private float velocityOfMainCameraFieldOfView = 0;
    private float velocityOfAimingX = 0;
    private float velocityOfAimingY = 0;

    void Awake()
    {
        gunToCameraDiffrenceRotationX = transform.rotation.eulerAngles.x - mainCamera.transform.rotation.x;
        gunToCameraDiffrenceRotationY = transform.rotation.eulerAngles.y - mainCamera.transform.rotation.y;
        gunToCameraDiffrenceRotationZ = transform.rotation.eulerAngles.z - mainCamera.transform.rotation.z;
    }   

    void Start()
    {
    }

    void Update()
    {
        CheckGunRotation();
    }

    private void FixedUpdate()
    {
        RotateGun();
        Aiming();
    }

    void CheckGunRotation()
    {
        // Example: a Mouse X of 0.5 gives a yaw target of 3.5 degrees, while a value of 2 gives 14
        // and is clamped to 7. Mouse Y is negated before it is clamped.
        wantedYRotaion = Input.GetAxis("Mouse X") * gunYMaxRotaion;
        wantedXRotation = Input.GetAxis("Mouse Y") * gunXMaxRoataion * -1;
        wantedYRotaion = Mathf.Clamp(wantedYRotaion, gunYMinRotation, gunYMaxRotaion);
        wantedXRotation = Mathf.Clamp(wantedXRotation, gunXMinRotation, gunXMaxRoataion);
    }

    void RotateGun()
    {
        // Aiming holds the gun level. The smoothing state is left unchanged, so sway resumes from
        // its last value when aiming ends.
        if (!mouseLookScript.IsAiming())
        {
            currentYRotation = Mathf.SmoothDamp(currentYRotation, wantedYRotaion, ref velocityYRotation, smoothYRotationTime);
            currentXRotaion = Mathf.SmoothDamp(currentXRotaion, wantedXRotation, ref velocityXRotation, smoothXRotationTime);
            transform.localRotation = Quaternion.Euler(currentXRotaion, currentYRotation, 0);
        }
        else
        {
            transform.localRotation = Quaternion.Euler(0, 0, 0);
        }
    }

    void Aiming()
    {
        if(mouseLookScript.IsAiming())
        {
            // Both branches share the same SmoothDamp velocity fields, so switching between aiming
            // and not aiming continues from the current easing speed.
            secondCamera.fieldOfView = Mathf.SmoothDamp(secondCamera.fieldOfView,
                wantedSecondCameraFieldOfViewAiming, ref velocityOfSecondCameraFieldOfView, 
                secondCameraAimingSmoothTime);
            Camera mainCameraComponent = mainCamera.GetComponent<Camera>();
            mainCameraComponent.fieldOfView = Mathf.SmoothDamp(mainCameraComponent.fieldOfView, 
                wantedMainCameraFieldOfViewAiming, ref velocityOfMainCameraFieldOfView,
                mainCameraAimingSmoothTime);
            float newGunAimingX = Mathf.SmoothDamp(fpsCharacter.transform.position.x, aimingPosition.x,
                ref velocityOfAimingX, 0 *Time.deltaTime);
            float newGunAimingY = Mathf.SmoothDamp(fpsCharacter.transform.position.y, aimingPosition.y,
               ref velocityOfAimingY, 0 *Time.deltaTime);
            // Once a coordinate comes within a small margin below the aiming coordinate, or goes
            // past it, it snaps to that coordinate exactly. Z keeps the resting depth.
            if (newGunAimingX > aimingPosition.x-0.00000001)
            {
                newGunAimingX = aimingPosition.x;
            }
            if (newGunAimingY > aimingPosition.y-0.0001)
            {
                newGunAimingY = aimingPosition.y;
            }
            fpsCharacter.transform.localPosition = new Vector3(newGunAimingX, newGunAimingY, notAimingPosition.z);
        }
        else
        {
            secondCamera.fieldOfView = Mathf.SmoothDamp(secondCamera.fieldOfView, 
                wantedSecondCameraFieldOfViewNotAiming, ref velocityOfSecondCameraFieldOfView,
                secondCameraAimingSmoothTime);
            Camera mainCameraComponent = mainCamera.GetComponent<Camera>();
            mainCameraComponent.fieldOfView = Mathf.SmoothDamp(mainCameraComponent.fieldOfView,
                wantedMainCameraFieldOfViewNoAiming, ref velocityOfMainCameraFieldOfView,
                mainCameraAimingSmoothTime);
            float newGunAimingX = Mathf.SmoothDamp(fpsCharacter.transform.position.x, aimingPosition.x,
               ref velocityOfAimingX, aimingXSmoothTime *Time.deltaTime);
            float newGunAimingY = Mathf.SmoothDamp(fpsCharacter.transform.position.y, aimingPosition.y,
               ref velocityOfAimingY, aimingYSmoothTime * Time.deltaTime);
            // The resting position is applied directly, without easing.
            fpsCharacter.transform.localPosition = new Vector3(notAimingPosition.x, notAimingPosition.y, notAimingPosition.z);
        }

    }


}
