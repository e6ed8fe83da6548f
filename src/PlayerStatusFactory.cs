/*
 * Keeps a networked player's health and shield in the owner's Photon custom player properties and
 * handles hits, death and respawn across clients. Damage arrives as the DealDamage RPC, which only
 * the owning copy applies: health damage first, then shield damage, with any shield damage beyond
 * the remaining shield spilling into health. When health reaches zero, it broadcasts Die with the
 * hitter and the owner. Die plays the death on every client and, on the victim's machine, starts a
 * countdown that broadcasts Respawn. Respawn moves the body, refills the bars and undoes what
 * isDeadVariables switched off. The getters read the owner's properties, while the setters write
 * only on the owning client.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Photon.Realtime;
using ExitGames.Client.Photon;
using Com.Talmenex.MobileMultiplayerFps;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PlayerStatusFactory : MonoBehaviourPunCallbacks
{
    #region Varibles
    /// <summary>
    /// Custom property keys; public static so other scripts can read the same entries.
    /// </summary>
    public static string healthKeyNetwork = "Health";
    public static string filledHealthKeyNetwork = "FilledHealth";
    public static string deadKeyNetwork = "IsDead";
    public static string sheildKeyNetwork = "Sheild";
    public static string filledShieldKeyNetwork = "FilledShield";

    [Header("Health")]
    [SerializeField] Slider healthSlider = null;
    [SerializeField] Text healthAmountText = null;
    
    [Header("Sheild")]
    [SerializeField] Slider shieldSlider = null;
    [SerializeField] Text shieldAmountText = null;
    
    [Header("Animation related")]
    [SerializeField] private AnimationControllerFactory animatorFactoryScript;
    [SerializeField] private Animator thirdPersonAnimator;
    [SerializeField] private GameObject weapon;
    [SerializeField] private GameObject mainCamera;
    [SerializeField] private GameObject crossHair;
    /// <summary>
    /// About 0.784; FadeCharacterView stops raising the overlay's alpha once it reaches this.
    /// Starting from 0 at 0.01 per step, that takes 79 steps, nearly 8 seconds.
    /// </summary>
    private float alphaDimValue = 200 / 255f; //value 200 is for where the effect stops.

    [Header("Scripts Related")]
    [SerializeField] private MouseLookScriptFactory mouseControllerScript;
    [SerializeField] private GunControllerFactory gunControllerScript;
    [SerializeField] private BulletFactory bulletFactoryScriptRifle;
    [SerializeField] private BulletFactory bulletFactoryScriptSMG;

    [SerializeField] private ShootingFactory shootingFactoryScriptRifle;
    [SerializeField] private ShootingFactory shootingFactoryScriptSMG;
    [SerializeField] private MovementControllerFpsFactory movmentControllerScript;

    [Header("UI related")]
    [SerializeField] private GameObject characterView;
    [SerializeField] private GameObject respawnUI;
    /// <summary>
    /// Countdown length in seconds, counted down in whole-second steps.
    /// </summary>
    private float respawnTime = 7f;
    
    [Header("player Related")]
    //values not used except tracking for used for tracking death on network.
    private bool isDead = false;
    [SerializeField] private Rigidbody rb;
    [SerializeField] GameObject masterCrown;
    
    [SerializeField] ParticleSystem muzzleFlashPartical;
    [SerializeField] Light muzzleLight;

    /// <summary>
    /// Camera local position before the death ragdoll, restored on respawn.
    /// </summary>
    Vector3 mainCameraPosition;

    
    [Header("Sound related")]
    [SerializeField] private SoundFactory soundFactoryScript;
    #endregion






    /// <summary>
    /// The property entries must exist before any getter runs, because the getters cast them
    /// straight to float.
    /// </summary>
    private void Start()
    {
        mainCameraPosition = mainCamera.GetComponent<Transform>().localPosition;
        respawnUI.SetActive(false);
        masterCrown.SetActive(false);
        muzzleLight.enabled = false;


        movmentControllerScript.enabled = true;    //use this because only private photon logic can wrock this. this is needed to be enabled after respawning.
        isDead = false;
        SetDeathNetwork(false);
        SetHealthShieldStartingValues();
    }

    #region controlMythods

    /// <summary>
    /// Shield overflow example: with shield 50 and shieldDamage 70, the 20 left over comes off
    /// health, or health goes to 0 if it has 20 or less, and the shield becomes 0.
    /// </summary>
    [PunRPC]
    public void DealDamage(Player hitter, float shieldDamage, float healthDamage, bool isHeadShot)
    {
        // The RPC may reach every client, but only the owner's copy changes the shared values, and
        // never while the player is dead.
        if (this.gameObject.GetComponent<PhotonView>().IsMine && !isDead )
        {

            // Clamps at zero so health never goes negative.
            if(GetHealth() <= healthDamage) //checkingHealth
            {
                SetHealth(0f);
            }
            else
            {
                SetHealth(GetHealth() - healthDamage);
            }

            if(GetShield() >= shieldDamage)  //checkingSheild
            {
                SetShield(GetShield() - shieldDamage);
            }
            else
            {
                // The overflow is computed from the shield value before SetShield(0f) below.
                if((shieldDamage - GetShield()) >= GetHealth()) //ereas left from shield to be dealt with health
                {
                    SetHealth(0f);
                }
                else
                {
                    SetHealth(GetHealth() - (shieldDamage - GetShield()));
                }

                SetShield(0f);
            }

            UpdateSliders();
            
                      
            if (GetHealth() <= 0) //trigger death
            {
                // The hitter becomes the killer and this view's owner the victim, buffered so late
                // joiners replay the death.
                this.gameObject.GetComponent<PhotonView>().RPC("Die", RpcTarget.AllBuffered, isHeadShot, hitter, this.gameObject.GetComponent<PhotonView>().Owner);
            }

        }

    }


    /// <summary>
    /// The crown shows on every client, but only the owner raises the cap to 100 and refills the
    /// shield to it.
    /// </summary>
    [PunRPC]
    public void MasterShield()
    {
        masterCrown.SetActive(true);

        if (this.gameObject.GetComponent<PhotonView>().IsMine)
        {
            print("amma master shield ");
            SetFilledShield(100f);
            SetShield(GetFilledShield());    //update some values to them for not to under deal them self.
            UpdateSliders();
        }
    }

    /// <summary>
    /// Lowers the cap back to 50 and clips a larger shield down to it. For example, 80 becomes 50,
    /// while 30 stays 30.
    /// </summary>
    [PunRPC]
    public void NormalShield()
    {
        masterCrown.SetActive(false);

        if (this.gameObject.GetComponent<PhotonView>().IsMine)
        {
            print("amma normal shield ");
            SetFilledShield(50f);
            
            if (GetShield() > GetFilledShield())
            {
                SetShield(GetFilledShield());
            }
            UpdateSliders();
        }
    }

    [PunRPC]
    public void FillShield()
    {
        if (this.gameObject.GetComponent<PhotonView>().IsMine)
        {
            SetShield(GetFilledShield());
            UpdateSliders();
        }

    }

    /// <summary>
    /// Not an RPC; SetHealth ignores non-owners, so on other clients only the sliders refresh.
    /// </summary>
    public void FillHealth()
    {
        SetHealth(GetFilledHealth());
        UpdateSliders();
    }



    [PunRPC]
    public void Respawn()
    {
        this.gameObject.GetComponent<Transform>().position = new Vector3(UnityEngine.Random.Range(FpsGameManager.minXValue, FpsGameManager.maxXValue), FpsGameManager.y, UnityEngine.Random.Range(FpsGameManager.minZValue, FpsGameManager.maxZValue));
        FillHealth();  //not really needed but used just in this project
        FillShield(); //not really needed but used just in this project
        isDeadVariables(false);
        // Ends a running fade chain and any muzzle-light timers before the overlay's alpha is
        // reset to 0.
        StopAllCoroutines();
        characterView.GetComponent<Image>().color = new Color(characterView.GetComponent<Image>().color.r, characterView.GetComponent<Image>().color.g,
                                                                        characterView.GetComponent<Image>().color.b, 0);

        //for third person
        muzzleLight.enabled = false;

        // Each weapon's Reload is called and its isReloading flag cleared, so the player does not
        // spawn mid-reload.
        shootingFactoryScriptRifle.Reload();
        shootingFactoryScriptRifle.isReloading = false;
        shootingFactoryScriptSMG.Reload();
        shootingFactoryScriptSMG.isReloading = false;
    }
    #endregion

    #region thirdperson related
    /// <summary>
    /// Muzzle light comes on 0.05 s after the flash particles and goes off 0.05 s later.
    /// </summary>
    [PunRPC]
    public void thirdPersonShooting()
    {
        muzzleFlashPartical.Play();
        StartCoroutine(StartMuzzleLight());
    }


    /// <summary>
    /// Runs on every client, but only the victim's machine starts the countdown, so Respawn is
    /// broadcast once.
    /// </summary>
    [PunRPC]
    public void Die(bool isHeadShot, Player killer, Player victim)
    {
        if (victim == PhotonNetwork.LocalPlayer)
        {
            StartCoroutine(StartRespawiningTime());
        }
        isDeadVariables(true);
        Scores.UpdateScore(killer, victim, PhotonNetwork.LocalPlayer);
        thirdPersonAnimator.SetBool("HeadShot", isHeadShot);
        if (isHeadShot)
        {
            // Random.Range with int bounds excludes the upper bound, so a headshot picks animation
            // 0 or 1 and other deaths pick 0, 1 or 2.
            thirdPersonAnimator.SetInteger("DeathNum", UnityEngine.Random.Range(0, 2));
        }
        else
        {
            thirdPersonAnimator.SetInteger("DeathNum", UnityEngine.Random.Range(0, 3));
        }
        StartCoroutine(FadeCharacterView());


    }

    #endregion

    #region Private Mythods
    private void UpdateSliders()
    {
        // Fractions for the bars, for example shield 25 of 50 gives 0.5.
        healthSlider.value = GetHealth() / GetFilledHealth();
        shieldSlider.value = GetShield() / GetFilledShield();
        healthAmountText.text = "Health : " + GetHealth() + "/" + GetFilledHealth();
        shieldAmountText.text = "Sheild : " + GetShield() + "/" + GetFilledShield();
    }

    /// <summary>
    /// use network for setting shared data.
    /// sets health and sheild value.
    /// </summary>
    private void SetHealthShieldStartingValues()
    {
        if (this.gameObject.GetComponent<PhotonView>().IsMine)   //only create network data once.
        {
            SetFilledHealth(100f);
            SetHealth(GetFilledHealth());
            SetFilledShield(50f);
            SetShield(GetFilledShield());
            UpdateSliders();
        }
        
    }


    #region ObjectNetworking
    /// <summary>
    /// handles of the health sharing with the network.
    /// </summary>
    /// <param name="health"></param>
    private void SetHealth(float health)
    {
        if (this.gameObject.GetComponent<PhotonView>().IsMine)
        {
            Hashtable healthProps = new Hashtable()
            {
                { healthKeyNetwork, health}
            };

            PhotonNetwork.LocalPlayer.SetCustomProperties(healthProps);
        }
        
    }

    private float GetHealth()
    {
        object health;

        // TryGetValue leaves null when the key is absent, and unboxing null to float throws, so
        // the entry must already exist.
        this.gameObject.GetComponent<PhotonView>().Owner.CustomProperties.TryGetValue(healthKeyNetwork, out health);
        return (float)health;
    }

    /// <summary>
    /// handles of the sheild sharing with the network.
    /// </summary>
    /// <param name="shield"></param>
    private void SetShield(float shield)
    {
        if (this.gameObject.GetComponent<PhotonView>().IsMine)
        {
            Hashtable shieldProps = new Hashtable()
            {
                { sheildKeyNetwork, shield}
            };

            PhotonNetwork.LocalPlayer.SetCustomProperties(shieldProps);
        }
        else
        {
            Debug.Log("Your not the local player and trying to acess the shield");
        }

    }

    private float GetShield()
    {
        object shield;

        this.gameObject.GetComponent<PhotonView>().Owner.CustomProperties.TryGetValue(sheildKeyNetwork, out shield);
        return (float)shield;
    }

    /// <summary>
    /// is used for normal and master shield to track their level.
    /// </summary>
    /// <param name="filledShield"></param>
    private void SetFilledShield(float filledShield)
    {
        if (this.gameObject.GetComponent<PhotonView>().IsMine)
        {
            Hashtable filledShieldProps = new Hashtable()
            {
                { filledShieldKeyNetwork, filledShield}
            };

            PhotonNetwork.LocalPlayer.SetCustomProperties(filledShieldProps);
        }
        else
        {
            Debug.Log("Your not the local player and trying to acess the shield");
        }

    }

    private float GetFilledShield()
    {
        object filledShield;

        this.gameObject.GetComponent<PhotonView>().Owner.CustomProperties.TryGetValue(filledShieldKeyNetwork, out filledShield);
        return (float)filledShield;
    }


    private void SetFilledHealth(float filledHealth)
    {
        if (this.gameObject.GetComponent<PhotonView>().IsMine)
        {
            Hashtable filledHealthProps = new Hashtable()
            {
                { filledHealthKeyNetwork, filledHealth}
            };
            PhotonNetwork.LocalPlayer.SetCustomProperties(filledHealthProps);
        }
        else
        {
            Debug.Log("Your not the local player and trying to acess the health");
        }

    }
    private float GetFilledHealth()
    {
        object filledHealth;

        this.gameObject.GetComponent<PhotonView>().Owner.CustomProperties.TryGetValue(filledHealthKeyNetwork, out filledHealth);
        return (float)filledHealth;
    }


    /// <summary>
    /// Publishes the death flag for other scripts; the local isDead field is what gates damage
    /// here.
    /// </summary>
    private void SetDeathNetwork(bool isDead)
    {
        if (this.gameObject.GetComponent<PhotonView>().IsMine)
        {
            Hashtable isDeadProps = new Hashtable()
            {
                { deadKeyNetwork, isDead}
            };
            PhotonNetwork.LocalPlayer.SetCustomProperties(isDeadProps);
        }

    }
    #endregion




    /// <summary>
    /// Example: a counter of 7 shows "Respawning in 7".
    /// </summary>
    private void UpdateRespawnText(float counter)
    {
        respawnUI.GetComponent<Text>().text = "Respawning in " + counter;
    }

    /// <summary>
    /// Gravity, movement and the death animation change on every client. Weapon, crosshair, input
    /// scripts, the network flag and the camera ragdoll change only on the owner.
    /// </summary>
    private void isDeadVariables(bool isPlayerDead)
    {
        isDead = isPlayerDead;

        rb.useGravity = !isPlayerDead;
        movmentControllerScript.enabled = !isPlayerDead;
        thirdPersonAnimator.SetBool("IsDead", isPlayerDead);


        if (this.gameObject.GetComponent<PhotonView>().IsMine)
        {
            
            weapon.SetActive(!isPlayerDead);
            crossHair.SetActive(!isPlayerDead);
            mouseControllerScript.enabled = !isPlayerDead;
            gunControllerScript.enabled = !isPlayerDead;
            bulletFactoryScriptRifle.enabled = !isPlayerDead;
            bulletFactoryScriptSMG.enabled = !isPlayerDead;
            

            SetDeathNetwork(isPlayerDead);
            if (isPlayerDead)
            {
                //activating ragdoll for the player
                mainCameraPosition = mainCamera.GetComponent<Transform>().localPosition;
                // A Rigidbody plus the enabled BoxCollider lets the camera fall physically; its
                // position was saved just before so respawn can put it back.
                mainCamera.gameObject.AddComponent(typeof(Rigidbody));
                mainCamera.gameObject.GetComponent<BoxCollider>().enabled = true;
                soundFactoryScript.GetComponent<PhotonView>().RPC("PauseAllSounds", RpcTarget.AllBuffered);
            }
            else
            {
                // The Rigidbody is added only on death, so it is checked before being destroyed.
                if (mainCamera.GetComponent<Rigidbody>())
                {
                    Destroy(mainCamera.GetComponent<Rigidbody>());
                }

                mainCamera.gameObject.GetComponent<BoxCollider>().enabled = false;
                mainCamera.GetComponent<Transform>().localPosition = mainCameraPosition;
                // Respawn already sets the weapons' reload state, and this call comes after it
                // through isDeadVariables(false).
                shootingFactoryScriptRifle.ReloadWhenEmpty();
                shootingFactoryScriptSMG.ReloadWhenEmpty();
            }
        }
    }
    #endregion

    #region IEnumerators

    /// <summary>
    /// Each pass waits 0.1 s, raises alpha by 0.01 and starts a fresh copy of itself until alpha
    /// reaches alphaDimValue.
    /// </summary>
    IEnumerator FadeCharacterView()
    {
        yield return new WaitForSeconds(0.1f);
        if(characterView.GetComponent<Image>().color.a < alphaDimValue)
        {
            characterView.GetComponent<Image>().color = new Color(characterView.GetComponent<Image>().color.r, characterView.GetComponent<Image>().color.g,
                                                                    characterView.GetComponent<Image>().color.b, characterView.GetComponent<Image>().color.a + 0.01f);
            StartCoroutine(FadeCharacterView());
        }
    }

    IEnumerator StartRespawiningTime()
    {
        UpdateRespawnText(respawnTime);
        respawnUI.SetActive(true);
        float waitedRespawnTime = 0f;
        // With respawnTime 7, the text shows 7, then 6 down to 0 over seven one-second waits, and
        // then Respawn is broadcast.
        while (waitedRespawnTime < respawnTime) //cheking every second if respawn time passed
        {
            yield return new WaitForSeconds(1f);
            waitedRespawnTime += 1;
            UpdateRespawnText(respawnTime - waitedRespawnTime);

        }

        respawnUI.SetActive(false);
        gameObject.GetComponent<PhotonView>().RPC("Respawn", RpcTarget.AllBuffered);
    }

    /// <summary>
    /// Started and stopped by name in StartMuzzleLight; stopping by name only affects coroutines
    /// started with the string overload, so both calls must use the name.
    /// </summary>
    IEnumerator StopMuzzleLight()
    {
        yield return new WaitForSeconds(0.05f);
        muzzleLight.enabled = false;
    }


    IEnumerator StartMuzzleLight()
    {
        yield return new WaitForSeconds(0.05f);
        muzzleLight.enabled = true;
        StopCoroutine("StopMuzzleLight"); // an earlier shot's timer would put this light out too soon.
        StartCoroutine("StopMuzzleLight");
    }
    #endregion
}
