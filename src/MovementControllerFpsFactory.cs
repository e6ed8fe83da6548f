/*
 * Moves a networked first-person player body and keeps its footstep sounds and animations in step
 * with how fast it actually moves. Each Update reads the input axes into a velocity vector and
 * raycasts down for ground contact. On the owning client only, FixedUpdate then moves, jumps and
 * crouches the Rigidbody. Move measures real speed from the position change since the previous
 * step and hands it to CheckMovmentsSounds. That method classifies the player as running, walking
 * or idle, drives both weapon animators and sends buffered RPCs through the shared SoundFactory
 * object so every client plays or stops the matching loop.
 */
using UnityEngine;
using Photon.Pun;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(MouseLookScriptFactory))]
public class MovementControllerFpsFactory : MonoBehaviourPunCallbacks
{

    private Rigidbody rb;
    private KeyCode sprintKeyCode;
    
    private bool isRunning = false;
    private bool isWalking = false;

    [Header("Movements")]
    [SerializeField] private float speed = 5;
    /// <summary>
    /// Target for currentRunSpeed while sprinting, so a full sprint moves at twice the base speed.
    /// </summary>
    private int multiplySpeedToRun = 2;
    /// <summary>
    /// Desired horizontal velocity in units per second, rebuilt from input on every Update; Move
    /// applies it only when it is nonzero.
    /// </summary>
    private Vector3 velocity = Vector3.zero;

    /// <summary>
    /// Set at the end of every Move and read by the next one to derive currentSpeed; it starts at
    /// Vector3.zero, so the first measurement is the distance from the origin.
    /// </summary>
    private Vector3 previousFramePosition;

    private float currentSpeed = 0f;

    [SerializeField] private MouseLookScriptFactory mouseLookScript;
    /// <summary>
    /// Multiplier applied to velocity: 1 is normal movement, 2 is sprint, 0.5 is aiming and 0.3 is
    /// crouching.
    /// </summary>
    private float currentRunSpeed = 1;
    private float runVelocity = 0.0f;   //is used with the smooth damp to keep track of amount of speed player changed.
    /// <summary>
    /// SmoothDamp time for currentRunSpeed; 0 makes the multiplier reach its target almost at once.
    /// </summary>
    private float changeSpeedSmoothTime;


    [Header("jumpValues")]
    private bool isGrounded = true;
    [SerializeField] private float jumpForce = 50f; //only used for rigidbody limit from inspector you can set rigidBody jumping height.

    private CapsuleCollider capCollider;
    [SerializeField] private LayerMask jumpableLayer;
    private KeyCode jumpKeyCode;
    private float colliderRadius;
    /// <summary>
    /// Minimum seconds between two jumps, measured against jumpTime, the Time.time of the last
    /// jump.
    /// </summary>
    private float waitToJump;
    private float jumpTime;
    private float distToGround;
    private bool isJumping;


    #region sounds
    [Header("Sounds related")]
    [Tooltip("Jump sound when player jumps.")]
    public AudioSource jumpSound;

    [Tooltip("Sound Bullet makes when hits target.")]
    public AudioSource bulletHitSound;

    [Tooltip("Walk sound player makes.")]
    public AudioSource walkSound = null;

    [Tooltip("Run Sound player makes.")]
    public AudioSource runSound = null;
    [Tooltip("Changing weapon sound")]
    public AudioSource weaponChangeSound;

    [SerializeField] private SoundFactory soundFactoryScript;
    #endregion





    //crouching related.
    [Header("Crouching")]
    private KeyCode crouchKeyCode;
    private Vector3 standingLocalScale;
    private Vector3 crouchingLocalScale;
    private bool isCrouching;
    private float timeTakesToCrouch = 15f;
    private float crouchMovementSpeed = 0.3f;
    private float minChargeValue = 0f;
    private float maxChargeValue = 1f;
    private float chargingSlideValue = 0.0f;
    /// <summary>
    /// SmoothDamp state for easing the collider height back to standing.
    /// </summary>
    private float crouchVelocity = 0f;
    [SerializeField] private float crouchSmoothTime = 0.3f;
    /// <summary>
    /// Standing collider height cached in Start, so crouching halves it and standing restores it
    /// relative to this value.
    /// </summary>
    private float capColliderHeight;



    [Header("Aiming")]
    private float aimingMovementSpeed = 0.5f;

    

    [Header("Animation related")]
    [SerializeField] private AnimationControllerFactory animatorFactoryScriptRifle;
    [SerializeField] private AnimationControllerFactory animatorFactoryScriptSmg;
    [SerializeField] private Animator thirdPersonAnimator;

    /// <summary>
    /// Set when the player is crouched while still measured at walk or run speed; cleared when idle
    /// or when the crouch key is released.
    /// </summary>
    private bool isSliding;

    void Start()
    {
        jumpKeyCode = KeyCode.Space;
        sprintKeyCode = KeyCode.LeftShift;
        crouchKeyCode = KeyCode.LeftControl;
        waitToJump = 1.2f;
        jumpTime = 0.0f;
        standingLocalScale = new Vector3(1, 1, 1);
        crouchingLocalScale = new Vector3(1,0.6f,1);
        rb = GetComponent<Rigidbody>();
        capCollider = GetComponent<CapsuleCollider>();
        // World-space half-height taken once at Start, so the later changes to capCollider.height
        // do not change the ground ray's length.
        distToGround = capCollider.bounds.extents.y;
        capColliderHeight = capCollider.height;

    }
    /// <summary>
    /// Runs on every copy of this player, so the ground flag stays current each frame, while
    /// FixedUpdate applies movement only on the owner.
    /// </summary>
    private void Update()
    {
        CheckMovments();
        CheckJump();
    }
    /// <summary>
    /// Jump relies on isGrounded, which CheckJump sets in Update.
    /// </summary>
    void FixedUpdate()
    {
        if (photonView.IsMine)
        {
            Move();
            Jump();
            Crouch();
        }
    }
    #region settersGetters

    public void CheckMovments()
    {
        Vector3 tempX = transform.right * Input.GetAxis("Horizontal");
        Vector3 tempZ = transform.forward * Input.GetAxis("Vertical");
        // Normalising keeps diagonal input from being faster: forward plus right gives length 1,
        // so with speed 5 the result is 5 rather than about 7.07.
        velocity = (tempX + tempZ).normalized * speed;
        CheckAnimationThirdPerson();
    }

    /// <summary>
    /// Smooth damp does the player move quickly or gradually.
    /// effects run jump crouch.
    /// </summary>
    public void Move()
    {
        
        // Measured speed, for example 0.1 units moved in a 0.02 s step gives 5 units per second.
        currentSpeed = (transform.position - previousFramePosition).magnitude / Time.deltaTime;

        // Classification uses the speed measured over the previous step, before this step's
        // movement is applied.
        CheckMovmentsSounds();

        // With no input, nothing moves and currentRunSpeed keeps its last value until input
        // returns.
        if(velocity != Vector3.zero)
        {
            float targetSpeed;
            // Checked in priority order: crouch key held, sprint while not aiming, still crouched,
            // aiming, then normal movement.
            if (Input.GetKey(crouchKeyCode))
            {
                targetSpeed = crouchMovementSpeed;
                // The 1.3 s smoothing lets a sprint multiplier of 2 decay gradually toward 0.3
                // instead of dropping straight to crouch speed.
                changeSpeedSmoothTime = 1.3f;
            }
            else if (Input.GetKey(sprintKeyCode) && !mouseLookScript.IsAiming())
            {
                targetSpeed = multiplySpeedToRun;
                changeSpeedSmoothTime = 0;   //needed for quick movments
            }
            else if (isCrouching)
            {
                targetSpeed = crouchMovementSpeed;
                changeSpeedSmoothTime = 0;
            }
            else if(mouseLookScript.IsAiming())
            {
                targetSpeed = aimingMovementSpeed;
                changeSpeedSmoothTime = 0;
            }
            else
            {
                
                targetSpeed = 1;
                changeSpeedSmoothTime = 0;
            }

            currentRunSpeed = Mathf.SmoothDamp(currentRunSpeed, targetSpeed, ref runVelocity, changeSpeedSmoothTime);
            // Example: speed 5, multiplier 2 and a 0.02 s step move the body 0.2 units in this
            // step.
            rb.MovePosition(rb.position + currentRunSpeed * velocity * Time.deltaTime);
            
        }
        
        previousFramePosition = transform.position;
        

       
    }


    public void CheckJump()
    {
        int distToGroundExtra = 1; //needed for jumping on a moving object.
        // If the pivot is at the collider centre, the ray reaches one unit past the collider's
        // bottom, so the player still counts as grounded a little above a surface.
        isGrounded = Physics.Raycast(transform.position, -Vector3.up, distToGround + distToGroundExtra);
        // This replaces the true that Jump sets, tying isJumping to being airborne.
        isJumping = !isGrounded;
    }


    public void CheckAnimationThirdPerson()
    {
        if (photonView.IsMine)
        {
            thirdPersonAnimator.SetFloat("Horizontal", Input.GetAxis("Horizontal"));
            thirdPersonAnimator.SetFloat("Vertical", Input.GetAxis("Vertical"));
            thirdPersonAnimator.SetBool("IsRunning", isRunning);
            thirdPersonAnimator.SetBool("IsCrouching", isCrouching);
            thirdPersonAnimator.SetBool("IsSliding", isSliding);
        }
        
    }

    public void Jump()
    {
        // Example: after a jump at t = 3.0, the next jump is allowed only once Time.time passes
        // 4.2, and only while grounded with the key held.
        if (Time.time - jumpTime > waitToJump && Input.GetKey(jumpKeyCode) && isGrounded)
        {
            isJumping = true;
            jumpTime = Time.time;
            // An impulse changes momentum at once, so the jump height depends on the Rigidbody's
            // mass.
            rb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);
            animatorFactoryScriptRifle.SetJumpingAnimation(true);
            animatorFactoryScriptSmg.SetJumpingAnimation(true);
            jumpSounds();
            movementsSounds(null);
        }
    }

    public void Crouch()
    {
        // Ducking halves the height immediately, while standing up eases back over
        // crouchSmoothTime.
        if (Input.GetKey(crouchKeyCode))  //crouching sharpness.
        {
            capCollider.height = capColliderHeight/2;
            isCrouching = true;
            animatorFactoryScriptRifle.SetCrouchAnimation(true);
            animatorFactoryScriptSmg.SetCrouchAnimation(true);
        }
        else
        {
            capCollider.height = Mathf.SmoothDamp(capCollider.height, capColliderHeight, ref crouchVelocity, crouchSmoothTime);
            isCrouching = false;
            isSliding = false;
        }

    }


    #endregion

    public bool IsRunning()
    {
        return isRunning;
    }

    public bool IsWalking()
    {
        return isWalking;
    }

    public bool IsCrouching()
    {
        return isCrouching;
    }

    public bool IsJumping()
    {
        return isJumping;
    }


    /// <summary>
    /// The argument picks which loop should play; every assigned source that does not match it is
    /// stopped, so passing null stops both. AllBuffered also replays these calls to players who
    /// join later.
    /// </summary>
    private void movementsSounds(AudioSource soundTobePlayed)
    {
        if (isGrounded)
        {
            if (walkSound)
            {
                if (walkSound.Equals(soundTobePlayed))
                {
                    soundFactoryScript.gameObject.GetComponent<PhotonView>().RPC("PlayWalkSound", RpcTarget.AllBuffered);
                }
                else
                {
                    soundFactoryScript.gameObject.GetComponent<PhotonView>().RPC("StopWalkSound", RpcTarget.AllBuffered);
                }
            }

            if (runSound)
            {
                if (runSound.Equals(soundTobePlayed))
                {
                    soundFactoryScript.gameObject.GetComponent<PhotonView>().RPC("PlayRunSound", RpcTarget.AllBuffered);
                }
                else
                {
                    soundFactoryScript.gameObject.GetComponent<PhotonView>().RPC("StopRunSound", RpcTarget.AllBuffered);
                }
            }

        }
        else
        {
            soundFactoryScript.gameObject.GetComponent<PhotonView>().RPC("StopWalkSound", RpcTarget.AllBuffered);
            soundFactoryScript.gameObject.GetComponent<PhotonView>().RPC("StopRunSound", RpcTarget.AllBuffered);
        }
    }

    private void jumpSounds()
    {
        if (jumpSound)
        {
            soundFactoryScript.gameObject.GetComponent<PhotonView>().RPC("PlayJumpSound", RpcTarget.AllBuffered);
            movementsSounds(null);
            
        }
    }
    

    /// <summary>
    /// With speed 5, above 6 counts as running, above 4 up to 6 as walking, and 4 or below as idle.
    /// Aiming at 2.5 and crouching at 1.5 therefore read as idle.
    /// </summary>
    private void CheckMovmentsSounds()
    {
        if (isGrounded)
        {
            

            if (currentSpeed > speed + 1 ) //is running
            {
                movementsSounds(runSound);
                isRunning = true;
                isWalking = false;
                animatorFactoryScriptRifle.SetRunningAnimation(true);
                animatorFactoryScriptSmg.SetRunningAnimation(true);
                // The slide flag holds only while momentum keeps the measured speed above the
                // walking threshold.
                if (isCrouching)
                {
                    isSliding = true;
                }
            }
            else if (currentSpeed > speed - 1) //is walking
            {
                movementsSounds(walkSound);
                isWalking = true;
                isRunning = false;
                animatorFactoryScriptRifle.SetWalkingAnimation(true);
                animatorFactoryScriptSmg.SetWalkingAnimation(true);
                if (isCrouching)
                {
                    isSliding = true;
                }
            }
            else //is idle
            {
                movementsSounds(null);
                isWalking = false;
                isRunning = false;
                animatorFactoryScriptRifle.SetIdleAnimation();
                animatorFactoryScriptSmg.SetIdleAnimation();
                isSliding = false;
            }
        }
        else
        {
            // In the air, isRunning and isWalking keep their last values while both animators show
            // idle.
            movementsSounds(null);
            animatorFactoryScriptRifle.SetIdleAnimation();
            animatorFactoryScriptSmg.SetIdleAnimation();
        }
        
    }
}
