/*
 * Turns mouse input into first-person look for the owning player's avatar, and only the owner's
 * copy stays enabled. Horizontal movement yaws the whole object and vertical movement pitches the
 * camera. Update accumulates target angles and checks aiming, and FixedUpdate eases the actual
 * rotations toward those targets with SmoothDamp. Holding Fire2 while neither weapon animator is
 * in its Reload state marks the player as aiming, plays the aim animation on both weapons and
 * switches to the aiming sensitivity. The recoil methods overwrite the targets directly.
 */
using UnityEngine;
using Photon.Pun;

public class MouseLookScriptFactory : MonoBehaviourPunCallbacks
{
    [Header("Cam and Player Rotation")]
    [SerializeField]
    private GameObject mainCamera;
    [SerializeField]
    private float mouseSenstivityNotAiming = 2;
    [SerializeField]
    private float mouseSenstivityAiming = 1;
    private float mouseCurrentSenstivity;
    private bool isAiming = false;
    private float minXRorationValue = -45;
    private float maxXRotationValue = 60;
    private float currentXCamRotation;
    private float wantedXCamRotation;
    private float currentYRotation;
    private float wantedYRotation;
    private float rotationXVelocity;
    private float rotationYVelocity;
    [SerializeField]
    private float smoothTime = 0.1f;
    private float previousWantedXval;
    [Header("OtherScripts")]
    [SerializeField]
    private AnimationControllerFactory animatorRifle;
    [SerializeField]
    private AnimationControllerFactory animatorSmg;
    void Start()
    {
        // Start replaces the inspector value of smoothTime with 0.05 seconds.
        smoothTime = 0.05f;
        // can move its this player
        gameObject.GetComponent<MouseLookScriptFactory>().enabled = photonView.IsMine;
        // The cursor is locked and hidden for look control, and EscapeMenu unlocks it while its
        // panel is open.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        mouseCurrentSenstivity = mouseSenstivityNotAiming;
    }

    void Update()
    {
        CheckRotation();
        CheckIfAiming();
        
    }

    private void FixedUpdate()
    {
        Rotate();
    }

    public void CheckRotation()
    {
        previousWantedXval = wantedXCamRotation;
        // Example: at a sensitivity of 2, a Mouse Y of 5 lowers the pitch target by 10 degrees.
        // Pitch is clamped to the range -45 to 60, and yaw is unbounded.
        wantedYRotation += Input.GetAxis("Mouse X") * mouseCurrentSenstivity;
        wantedXCamRotation -= Input.GetAxis("Mouse Y") * mouseCurrentSenstivity;
        wantedXCamRotation = Mathf.Clamp(wantedXCamRotation, minXRorationValue, maxXRotationValue);
    }

    private void CheckIfAiming()
    {
        // Aiming is re-evaluated every frame, so releasing Fire2 or entering a reload drops it on
        // the next frame.
        if(Input.GetAxis("Fire2") != 0 && !animatorRifle.isReloading() && !animatorSmg.isReloading())
        {
            isAiming = true;
            animatorRifle.SetAimingAnimation(isAiming);
            animatorSmg.SetAimingAnimation(isAiming);
            mouseCurrentSenstivity = mouseSenstivityAiming;
        }
        else
        {
            isAiming = false;
            mouseCurrentSenstivity = mouseSenstivityNotAiming;
        }
    }

    void Rotate()
    {
        RotatePlayerHorizonatl(wantedYRotation, smoothTime);
        RotateCamVertical(wantedXCamRotation, smoothTime);
    }

    void RotateCamVertical(float amount, float timeToSmooth)
    {
        currentXCamRotation = Mathf.SmoothDamp(currentXCamRotation, amount, ref rotationXVelocity, timeToSmooth);
        currentXCamRotation = Mathf.Clamp(currentXCamRotation, minXRorationValue, maxXRotationValue);
        mainCamera.transform.localRotation = Quaternion.Euler(currentXCamRotation, 0, 0);
    }

    void RotatePlayerHorizonatl(float amount,float timeToSmooth)
    {
        currentYRotation = Mathf.SmoothDamp(currentYRotation, amount, ref rotationYVelocity, timeToSmooth);
        // Yaw is applied to this object's world rotation, while pitch is applied to the camera's
        // local rotation, and the two together give the final view.
        transform.rotation = Quaternion.Euler(0, currentYRotation, 0);
    }

    public bool IsAiming()
    {
        return isAiming;
    }

    public float GetCurrentCamXRotation()
    {
        return currentXCamRotation;
    }

    public float GetCurrentYRotation()
    {
        return currentYRotation;
    }

    public Quaternion GetMainCamTransform()
    {
        return mainCamera.transform.localRotation;
    }

    public Quaternion GetplayerRotation()
    {
        return transform.rotation;
    }

    public void RecoilVertical(float amount, float timeToSmooth)
    {
        // Recoil sets the pitch target outright, clamped to the same range, and FixedUpdate then
        // eases the camera there.
        wantedXCamRotation = Mathf.Clamp(amount, minXRorationValue, maxXRotationValue);
    }

    public void RecoilHorizontal(float amount, float timeToSmooth)
    {
        // The yaw target is replaced without any clamping.
        wantedYRotation = amount;
    }
}
