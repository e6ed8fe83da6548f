/*
 * Runs one weapon for the local player. A shot shows a muzzle flash, sends sound and third-person
 * RPCs, spends a bullet and applies the next step of a fixed recoil pattern. The magazine size
 * equals the number of recoil steps. FixedUpdate decides each physics step whether firing is
 * allowed, Update polls the reload key, and OnGUI eases then draws a four-piece crosshair whose
 * spread follows movement. The eased crosshair offsets double as the spread bounds read by bullet
 * spawning.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class ShootingFactory : MonoBehaviour
{
    [Header("Cross Hair")]
    [SerializeField] private GameObject hitpoint;
    [SerializeField] private Texture horizontalCross;
    [SerializeField] private Texture verticalCross;
    /// <summary>
    /// Multiplied by Time.deltaTime before being passed to SmoothDamp, so the real easing time for
    /// piece sizes falls as the frame rate rises.
    /// </summary>
    [SerializeField] private float sizeSmoothTime;
    /// <summary>
    /// Offsets of each crosshair piece from the screen centre. The Max values apply while walking
    /// and the Min values otherwise. Each offset is subtracted from the centre when drawn, so a
    /// positive x moves a piece left.
    /// </summary>
    [SerializeField] private Vector2 horizontalCrossExpandValueMaxRight;
    [SerializeField] private Vector2 horizontalCrossExpandValueMinRight;
    [SerializeField] private Vector2 horizontalCrossExpandValueMaxLeft;
    [SerializeField] private Vector2 horizontalCrossExpandValueMinLeft;
    [SerializeField] private Vector2 verticalCrossExpandValueMaxUp;
    [SerializeField] private Vector2 verticalCrossExpandValueMinUp;
    [SerializeField] private Vector2 verticalCrossExpandValueMaxDown;
    [SerializeField] private Vector2 verticalCrossExpandValueMinDown;
    [SerializeField] private Vector2 horizontalCrossSizeMin;
    [SerializeField] private Vector2 vecticalCrossSizeMin;
    [SerializeField] private Vector2 horizontalCrossSizeMax;
    [SerializeField] private Vector2 vecticalCrossSizeMax;
    /// <summary>
    /// Extra distance added along a piece's own axis: the Min set while crouching, the Max set
    /// while jumping or running.
    /// </summary>
    [SerializeField] private float leftCrossExtraMin;
    [SerializeField] private float rightCrossExtraMin;
    [SerializeField] private float upCrossExtraMin;
    [SerializeField] private float downCrossExtraMin;
    [SerializeField] private float leftCrossExtraMax;
    [SerializeField] private float rightCrossExtraMax;
    [SerializeField] private float upCrossExtraMax;
    [SerializeField] private float downCrossExtraMax;
    /// <summary>
    /// Current eased offsets; these are both what gets drawn and what the range getters return.
    /// </summary>
    private Vector2 wantedLeftCrossPosition;
    private Vector2 wantedRightCrossPosition;
    private Vector2 wantedUpCrossPosition;
    private Vector2 wantedDownCrossPosition;
    private Vector2 wantedHorzontalCrossSize;
    private Vector2 wantedVerticalCrossSize;
    /// <summary>
    /// SmoothDamp velocity state, one per eased value, kept between calls so the damping stays
    /// continuous.
    /// </summary>
    private Vector2 horizontalSizeVelocity, leftVelocity, rightVelocity, verticalSizeVelocity, upVelocity, downVelocity;
    [SerializeField] private float smoothTime=1f;
    private bool isEscapeMenuOpened;
    /// <summary>
    /// One entry per bullet. The array length sets the magazine size, and shot n of a magazine uses
    /// entry n-1.
    /// </summary>
    [Header("Recoil")]
    [Tooltip("position for recoil x is position x , y is position y , z is crosshair increasing value")]
    [SerializeField] private Vector3[] recoilAddedValues;
    [SerializeField] private float recoilSmoothTime;
    private Vector3 wantedRecoilValue = Vector3.zero;
    private float recoilVelocity;
    [SerializeField] private float removeRecoiledValiesSmoothTime;
    private float removeRecoilVelocity;
    private Vector3 removeRecoiledValues = Vector3.zero;
    /// <summary>
    /// Advances by one per shot; Reload and ResetRecoilValues set it back to 0.
    /// </summary>
    private int recoilIndex;
    private Vector3 startRecoilPos;
    
    /// <summary>
    /// Passed with each recoil camera move and returned to bullet spawning by GetfireRate.
    /// </summary>
    [SerializeField] private float fireRate=0.1f;
    private float recoilXPrev;
    private float recoiledbackX;
    private float firstxPosition;
    
    /// <summary>
    /// Local z the weapon is pushed toward on each shot before CheckzValue brings it back.
    /// </summary>
    [Header("Z value Shaking")]
    [SerializeField] private float zRecoil;

    [Header("Z value Shaking")] 
    [SerializeField] private float smoothTimeForZRecoil;
    /// <summary>
    /// Resting z, 0.1 above the start z; CheckzValue always aims at wantedz minus 0.1, so at rest
    /// the weapon returns to its start z.
    /// </summary>
    private float zNormal;
    private float zCurrent;
    private float wantedz;
    private float velocityForRecoilz;

    private bool canShoot = true;
    
    [Header("Shooting")]
    [SerializeField] private GameObject[] muzzelFlashes;
    [SerializeField] private AudioSource shootSound;
    [SerializeField] private GameObject bulletSpawner;
    private bool isSettingGunUp;
    private int bulletCount;
    [SerializeField] private Text bulletsCountText;
    /// <summary>
    /// Public so WeaponChanger can clear it; while true, neither reload path starts the reload
    /// animation.
    /// </summary>
    public bool isReloading;
    
    [Header("Related scripts")]
    [SerializeField] private MouseLookScriptFactory mouseScript;
    [SerializeField] private MovementControllerFpsFactory movementScript;
    [SerializeField] private AnimationControllerFactory animationScript;
    [SerializeField] private SoundFactory soundFactoryScript;

    [Header("Reloading")]
    private KeyCode reloadKey = KeyCode.R;
    
    private void Start()
    {
        isSettingGunUp = true;
        canShoot = true;
        zNormal = transform.localPosition.z + 0.1f;
        wantedz = zNormal;
        zCurrent = zNormal;
        // An empty recoil array means a magazine of zero bullets.
        bulletCount = recoilAddedValues.Length;
        print("bullet count is " + bulletCount);
        bulletsCountText.text = bulletCount.ToString();
        ResetRecoilValues();
    }

    private void Update()
    {
        CheckReload();
    }

    private void FixedUpdate()
    {
        // Firing is allowed unless the player is running, though running while jumping or
        // crouching still allows it. An empty magazine or a playing reload animation then forces
        // it false.
        canShoot = !movementScript.IsRunning() || movementScript.IsJumping() || movementScript.IsCrouching();
        if (bulletCount <= 0 || animationScript.isReloading())
        {
            canShoot = false;
        }
        CheckzValue();
    }

    void OnGUI()
    {
        // Easing runs before drawing. OnGUI can run several times per frame, and each call
        // advances the easing again.
        CheckCrossHair();
        DrawCrossHair();
    }

    //getters : 
    
    public float GetMinHorizontalRange() //for bullet spawning
    {
        // These ranges are in GUI pixels: left and right x bound the horizontal spread, up and
        // down y bound the vertical spread.
        return wantedLeftCrossPosition.x;
    }

    public float GetMaxHorizontalRange() //for bullet spawning
    {
        return wantedRightCrossPosition.x;
    }

    public float GetMaxVerticalRange() //for bullet spawning
    {
        return wantedUpCrossPosition.y;
    }

    public float GetMinVerticalRange() //for bullet spawning
    {
        return wantedDownCrossPosition.y;
    }

    public float GetfireRate() //for bullet spawning
    {
        return fireRate;
    }
    
    /*
     * Shooting
     */

    public void Shoot()
    {
        // Random.Range with ints excludes the upper bound, so every flash can be chosen; the array
        // must hold at least one entry.
        GameObject muzzelFlashGO = Instantiate(muzzelFlashes[UnityEngine.Random.Range(0, muzzelFlashes.Length)], bulletSpawner.transform.position, Quaternion.identity,bulletSpawner.transform);
        // Forces the flash's local rotation and offset relative to the spawner, overriding the
        // world values given to Instantiate.
        muzzelFlashGO.GetComponent<Transform>().localEulerAngles = Vector3.zero;
        muzzelFlashGO.GetComponent<Transform>().localPosition = new Vector3(-0.06f, 0, 0);
        // Shoot itself checks neither canShoot nor bulletCount; each call spends one bullet and
        // one recoil step.
        bulletCount--;
        bulletsCountText.text = bulletCount.ToString();
        print("all bullets are " + recoilAddedValues.Length);
        // RpcTarget.All includes this client, so the local copy runs the third-person shot too.
        gameObject.transform.root.gameObject.GetComponent<PhotonView>().RPC("thirdPersonShooting", RpcTarget.All);
        SetUpRecoil();
        RunShootSound();
        wantedz = zRecoil;
        // Spending the last bullet starts the reload animation automatically.
        if (bulletCount <= 0)
        {
            ReloadWhenEmpty();
        }
    }

    public void RunShootSound()
    {
        // Sent through the SoundFactory's own PhotonView, so the shot sound plays on that object
        // on every client.
        soundFactoryScript.gameObject.GetComponent<PhotonView>().RPC("ShootSound", RpcTarget.All);
    }

    public bool CanShoot()
    {
        return canShoot;
    }

    public void SetSettingGunUp(bool isSettingGun)
    {
        isSettingGunUp = isSettingGun;
    }

    public bool IsSettingGunUp()
    {
        return isSettingGunUp;
    }

    public void Reload()
    {
        // Refills to the full pattern length and restarts the pattern, so every magazine repeats
        // the same recoil sequence.
        recoilIndex = 0;
        bulletCount = recoilAddedValues.Length;
        bulletsCountText.text = bulletCount.ToString();
    }
    public void SetEscapeMenu(bool isOpened)
    {
        isEscapeMenuOpened = isOpened;
    }

    public void ReloadWhenEmpty()
    {
        // An empty recoil array makes bulletCount < Length false at 0, so nothing starts in that
        // case.
        if (!isReloading && bulletCount <= 0 && bulletCount<recoilAddedValues.Length)
        {
            animationScript.SetReloadingAnimation(true);
        }
    }

    public int GetBulletCount()
    {
        return bulletCount;
    }

    /*
     * Private Methods
     */
    
    private void SetUpRecoil()
    {
        // The first matching state sets the multiplier: aiming 0.5, else crouching 0.75, else
        // walking 2, else jumping 4, else 1. For example, a walking shot with step (2, 1, 3)
        // stores (4, 2, 6).
        float recoilMultiplier = 1;
        if (mouseScript.IsAiming())
        {
            recoilMultiplier = 0.5f;
        }else if (movementScript.IsCrouching())
        {
            recoilMultiplier = 0.75f;
        }else if (movementScript.IsWalking())
        {
            recoilMultiplier = 2f;
        }else if (movementScript.IsJumping())
        {
            recoilMultiplier = 4f;
        }
        startRecoilPos.x = mouseScript.GetCurrentCamXRotation();
        // The camera calls receive the current rotation minus the raw step; the multiplier affects
        // only wantedRecoilValue.
        mouseScript.RecoilVertical(mouseScript.GetCurrentCamXRotation()-recoilAddedValues[recoilIndex].x,fireRate);
        mouseScript.RecoilHorizontal(mouseScript.GetCurrentYRotation()-recoilAddedValues[recoilIndex].y,fireRate);
        wantedRecoilValue = recoilAddedValues[recoilIndex++]*recoilMultiplier;
    }

    private void ResetRecoilValues()
    {
        firstxPosition = mouseScript.GetCurrentCamXRotation();
        recoilIndex = 0;
        recoiledbackX = 0;
        removeRecoiledValues.x = 0;
    }
    private void CheckReload()
    {
        // GetKey is true on every frame the key is held, so the request repeats while it is held
        // unless isReloading is set. A full magazine never starts a reload.
        if (Input.GetKey(reloadKey) && !isReloading && bulletCount<recoilAddedValues.Length)
        {
            animationScript.SetReloadingAnimation(true);
        }
    }

    private void DrawCrossHair()
    {
        GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, 1);
        // The pieces and the hitpoint object are shown only when the player is not aiming, the
        // escape menu is closed, and the player is not running (or is running while also jumping
        // or crouching). This is the same movement rule that canShoot uses.
        if (!mouseScript.IsAiming() && (!movementScript.IsRunning() || movementScript.IsJumping() ||
                                        movementScript.IsCrouching()) && !isEscapeMenuOpened)
        {
            hitpoint.SetActive(true);
            DrawLeft();
            DrawRight();
            DrawUp();
            DrawDown();
        }
        else
        {
            hitpoint.SetActive(false);
        }

        

    }

    private void CheckCrossHair()
    {
        CheckHorizontalCrossHair();
        CheckVerticalCrossHair();
    }

    private void CheckHorizontalCrossHair()
    {
        bool isWalking = movementScript.IsWalking();
        Vector2 crossSize = isWalking ? horizontalCrossSizeMax : horizontalCrossSizeMin;
        Vector2 wantedLeftCrossHairPosition = isWalking? horizontalCrossExpandValueMaxLeft : horizontalCrossExpandValueMinLeft;
        Vector2 wantedRightCrossHairPosition = isWalking? horizontalCrossExpandValueMaxRight : horizontalCrossExpandValueMinRight;
        // For example, a running player who is not walking, with Min left x 20 and
        // leftCrossExtraMax 10, aims the left piece at 30.
        if (movementScript.IsJumping() || movementScript.IsRunning())
        {
            wantedLeftCrossHairPosition.x = AddExtra(wantedLeftCrossHairPosition.x,leftCrossExtraMax);
            wantedRightCrossHairPosition.x = AddExtra(wantedRightCrossHairPosition.x,rightCrossExtraMax);
        }else if (movementScript.IsCrouching())
        {
            wantedLeftCrossHairPosition.x = AddExtra(wantedLeftCrossHairPosition.x,leftCrossExtraMin);
            wantedRightCrossHairPosition.x = AddExtra(wantedRightCrossHairPosition.x,rightCrossExtraMin);
        }
        // At 60 frames per second a smooth time of 1 becomes about 0.017 seconds, so pieces settle
        // almost at once.
        wantedHorzontalCrossSize = Vector2.SmoothDamp(wantedHorzontalCrossSize,crossSize,ref horizontalSizeVelocity,sizeSmoothTime * Time.deltaTime);
        wantedLeftCrossPosition = Vector2.SmoothDamp(wantedLeftCrossPosition,wantedLeftCrossHairPosition,ref leftVelocity, smoothTime * Time.deltaTime);
        wantedRightCrossPosition = Vector2.SmoothDamp(wantedRightCrossPosition,wantedRightCrossHairPosition,ref rightVelocity, smoothTime * Time.deltaTime);
    }
    
    private void CheckVerticalCrossHair()
    {
        bool isWalking = movementScript.IsWalking();
        Vector2 crossSize = isWalking ? vecticalCrossSizeMax : vecticalCrossSizeMin;
        Vector2 wantedUpCrossHairPosition = isWalking? verticalCrossExpandValueMaxUp : verticalCrossExpandValueMinUp;
        Vector2 wantedDownCrossHairPosition = isWalking? verticalCrossExpandValueMaxDown : verticalCrossExpandValueMinDown;
        // Same treatment as the horizontal pass, applied on the y axis.
        if (movementScript.IsJumping() || movementScript.IsRunning())
        {
            wantedUpCrossHairPosition.y = AddExtra(wantedUpCrossHairPosition.y,upCrossExtraMax);
            wantedDownCrossHairPosition.y = AddExtra(wantedDownCrossHairPosition.y,downCrossExtraMax);
        }else if (movementScript.IsCrouching())
        {
            wantedUpCrossHairPosition.y = AddExtra(wantedUpCrossHairPosition.y,upCrossExtraMin);
            wantedDownCrossHairPosition.y = AddExtra(wantedDownCrossHairPosition.y,downCrossExtraMin);
        }
        wantedVerticalCrossSize = Vector2.SmoothDamp(wantedVerticalCrossSize,crossSize,ref verticalSizeVelocity,sizeSmoothTime* Time.deltaTime);
        wantedUpCrossPosition = Vector2.SmoothDamp(wantedUpCrossPosition,wantedUpCrossHairPosition,ref upVelocity, smoothTime * Time.deltaTime);
        wantedDownCrossPosition = Vector2.SmoothDamp(wantedDownCrossPosition,wantedDownCrossHairPosition,ref downVelocity, smoothTime * Time.deltaTime);

    }
    
    private void DrawLeft()
    {
        // The rectangle's top-left corner is the screen centre minus the eased offset.
        // Screen.width/2 uses integer division, so odd widths round down.
        float leftDrawnPosX = Screen.width/2 - wantedLeftCrossPosition.x;
        float leftDrawnPosY = Screen.height/2 - wantedLeftCrossPosition.y;
        GUI.DrawTexture(new Rect(leftDrawnPosX,leftDrawnPosY,wantedHorzontalCrossSize.x,wantedHorzontalCrossSize.y),horizontalCross);
    }

    private void DrawRight()
    {
        float rightDrawnPosX = Screen.width/2 - wantedRightCrossPosition.x;
        float rightDrawnPosY = Screen.height/2 - wantedRightCrossPosition.y;
        GUI.DrawTexture(new Rect(rightDrawnPosX,rightDrawnPosY,wantedHorzontalCrossSize.x,wantedHorzontalCrossSize.y),horizontalCross);

    }
    
    private void DrawUp()
    {
        float upDrawnPosX = Screen.width/2 - wantedUpCrossPosition.x;
        float upDrawnPosY = Screen.height/2 - wantedUpCrossPosition.y;
        GUI.DrawTexture(new Rect(upDrawnPosX,upDrawnPosY,wantedVerticalCrossSize.x,wantedVerticalCrossSize.y),verticalCross);

    }

    private void DrawDown()
    {
        float downDrawnPosX = Screen.width/2 - wantedDownCrossPosition.x;
        float downDrawnPosY = Screen.height/2 - wantedDownCrossPosition.y;
        GUI.DrawTexture(new Rect(downDrawnPosX,downDrawnPosY,wantedVerticalCrossSize.x,wantedVerticalCrossSize.y),verticalCross);

    }

    private float AddExtra(float currentPosition,float extraValue)
    {
        return currentPosition + extraValue;
    }

    private void CheckzValue()
    {
        // For example, start z 0.5 gives zNormal 0.6, and zRecoil 0.3 gives a target of 0.2. Once
        // zCurrent drops below 0.3, wantedz flips back to 0.6 and the target returns to 0.5. If
        // zRecoil lies above zCurrent, the flip happens on the next step.
        if (zCurrent < wantedz)
        {
            wantedz = zNormal;
        }
        // Runs in FixedUpdate, so SmoothDamp steps by the fixed time step.
        zCurrent = Mathf.SmoothDamp(zCurrent,wantedz-0.1f,ref velocityForRecoilz,smoothTimeForZRecoil);
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, zCurrent);
    }
    
}
