/*
 * Fires hitscan shots for the local weapon on every frame the left mouse button is held and the
 * linked ShootingFactory allows a shot. A ray from a randomly jittered crosshair point is cast
 * against every layer outside ignoreLayers, and the hit object's tag decides what happens. A hit
 * on another networked player who is not flagged dead gets distance-scaled, rounded shield and
 * health damage, floating damage text, a crosshair flash and a buffered DealDamage RPC. Other tags
 * spawn an impact effect, and explosive objects are destroyed with a sound that is removed once it
 * stops playing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class BulletFactory : MonoBehaviourPunCallbacks
{
    [Header("Bullet values")]
    [SerializeField]
    private LayerMask ignoreLayers;
    RaycastHit hit;
    [SerializeField]
    private Camera fpsCam;
    /// <summary>
    /// Seconds since the last shot, compared with the fire rate so that shots are spaced at least
    /// one interval apart.
    /// </summary>
    private float timePassed = 0;
    [SerializeField]
    private float bulletRange;
    [SerializeField]
    private float sheildDamageFromBody;
    [SerializeField]
    private float shieldDamageFromHead;
    [SerializeField]
    private float healthDamageFromBody;
    [SerializeField]
    private float healthDamageFromHead;
    [Header("effects")]
    [SerializeField]
    private GameObject concereteBulletHoleEffect;
    [SerializeField]
    private GameObject woodBulletHoleEffect;
    [SerializeField]
    private GameObject sandBulletEffect;
    [SerializeField]
    private GameObject bulletEffectNoHolewood;
    [SerializeField]
    private GameObject bigExplosion;
    [SerializeField]
    private GameObject groundFire;
    [SerializeField]
    private GameObject bloodEffect;
    [SerializeField]
    private GameObject metalHitEffect;
    [SerializeField]
    private GameObject explodeEffect;
    [SerializeField]
    private GameObject boomSound;
    [Header("HitPlayerUI")]
    [SerializeField]
    private Image Aim;
    /// <summary>
    /// Crosshair colors, set in Start: green at rest and red for the hit flash.
    /// </summary>
    Color normalAim;
    Color hitAim;
    [SerializeField]private GameObject headShotUIDamage;
    [SerializeField] private GameObject bodyShotShieldUIDamage;
    [SerializeField] private GameObject bodyShotDirectUIDamage;
    [SerializeField]private Camera mainCamera;
    [SerializeField] private GameObject canvas;

    [Header("PlayerRelated")]
    private string playertag = "Player";
    /// <summary>
    /// A collider with exactly this name counts as a headshot, and any other collider on a player
    /// counts as a body shot.
    /// </summary>
    private string headGameObjectName = "swat:Head";
    [SerializeField]
    private float floatInfrontOfWall = 0.3f;
    [Header("Related Scripts")]
    [SerializeField]
    private ShootingFactory shootingFactoryScript;
    [SerializeField]
    private MouseLookScriptFactory mouseScript;


    void Start()
    {
        normalAim = Color.green;
        hitAim = Color.red;
        Aim.color = normalAim;
    }

    void Update()
    {
        timePassed += Time.deltaTime;
        
        // All four conditions must hold. timePassed resets only when a shot fires, so holding the
        // button fires once per fire-rate interval.
        if (Input.GetMouseButton(0) && shootingFactoryScript.CanShoot()
            && !shootingFactoryScript.IsSettingGunUp()
            && shootingFactoryScript.GetfireRate() < timePassed)
        {
            timePassed = 0;
            // Viewport (0.5, 0.5) is the screen center, and the random offsets move the ray off
            // center to scatter shots within the weapon's spread.
            Ray ray = fpsCam.ViewportPointToRay(
                new Vector3(0.5f
                -HorizontalCrossHairAccuracy(),
                0.5f - VerticalCrossHairAccuracy()));
            shootingFactoryScript.Shoot();
            if (Physics.Raycast(ray, out hit, bulletRange, ~ignoreLayers))
            {
                print("you hit " + hit.transform.gameObject.tag);
                print("collider name " + hit.collider.gameObject.name);
                // Strength falls linearly from 1 at the muzzle to 0 at bulletRange. For example, a
                // range of 100 and a hit distance of 25 give 0.75, so a body shield damage of 40
                // becomes 30.
                float newBulletStrength = (bulletRange - hit.distance) / bulletRange;
                print("hit distance " + hit.distance);
                print("bullet strength is : " + newBulletStrength);
                print("body damage " + (newBulletStrength*sheildDamageFromBody));
                if (hit.transform.gameObject.tag == playertag)
                {
                    if (newBulletStrength > 0)
                    {
                        // The PhotonView is looked up on the root of the hit hierarchy, not on the
                        // collider that was struck.
                        GameObject playerToBeDamaged = hit.transform.root.gameObject;
                        // Hits on the local player's own avatar are ignored.
                        if (!playerToBeDamaged.GetComponent<PhotonView>().IsMine)
                        {
                            object isDeadLocaly;
                            // The dead flag is read from the owner's Photon custom properties, and
                            // a missing key counts as alive.
                            playerToBeDamaged.GetComponent<PhotonView>().Owner.CustomProperties.TryGetValue(
                                PlayerStatusFactory.deadKeyNetwork, 
                                out isDeadLocaly);
                            isDeadLocaly = isDeadLocaly == null? false: isDeadLocaly;
                            if (!(bool)isDeadLocaly)
                            {
                                CheckAimColor(newBulletStrength);
                                Instantiate(bloodEffect, hit.point + (hit.normal * floatInfrontOfWall), Quaternion.LookRotation(hit.normal));
                                float healthDamage;
                                float shieldDamage;
                                bool isHeadShot;
                                if (hit.collider.gameObject.name == headGameObjectName)
                                {
                                    isHeadShot = true;
                                    healthDamage = newBulletStrength * healthDamageFromHead;
                                    shieldDamage = newBulletStrength * shieldDamageFromHead;
                                }
                                else
                                {
                                    isHeadShot = false;
                                    healthDamage = newBulletStrength * healthDamageFromBody;
                                    shieldDamage = newBulletStrength * sheildDamageFromBody;
                                }
                                // Each part is rounded separately before the two are summed. For
                                // example, 7.6 health and 12.4 shield become 8 and 12, for a
                                // displayed total of 20.
                                healthDamage = Mathf.RoundToInt(healthDamage);
                                shieldDamage = Mathf.RoundToInt(shieldDamage);
                                // retreiving on which body part the player hit to return how much therefore
                                //how much should the player get damaged

                                ShowDamageUI((int)(shieldDamage+healthDamage), isHeadShot, playerToBeDamaged);
                                // show the damage that the user made
                                playerToBeDamaged.GetComponent<PhotonView>().RPC("DealDamage",RpcTarget.AllBuffered,PhotonNetwork.LocalPlayer, shieldDamage, healthDamage, isHeadShot);
                                // do the damage
                            }
                        }
                    }
                }
                else if (hit.transform.gameObject.tag == "metal")
                {
                    Instantiate(metalHitEffect, hit.point + (hit.normal * floatInfrontOfWall), Quaternion.LookRotation(hit.normal));
                }
                else if (hit.transform.gameObject.tag == "explosable")
                {
                    // An explosive hit plays an explosion at the impact point and a boom sound at
                    // the object's position, then removes the object itself.
                    Instantiate(bigExplosion, hit.point + (hit.normal * floatInfrontOfWall), Quaternion.LookRotation(hit.normal));
                    GameObject soundObject = Instantiate(boomSound, hit.collider.gameObject.transform.position, Quaternion.identity);
                    StartCoroutine(DestroyObjectAfterFinishingSound(soundObject));
                    Destroy(hit.collider.gameObject);
                }
                else if (hit.transform.gameObject.tag == "explosable2")
                {
                    Instantiate(groundFire, hit.point + (hit.normal * floatInfrontOfWall), Quaternion.LookRotation(hit.normal));
                }
                else if (hit.transform.gameObject.tag == "concerete")
                {
                    Instantiate(concereteBulletHoleEffect, hit.point + (hit.normal * floatInfrontOfWall), Quaternion.LookRotation(hit.normal));
                }
                else if (hit.transform.gameObject.tag == "wood")
                {
                    Instantiate(woodBulletHoleEffect, hit.point + (hit.normal * floatInfrontOfWall), Quaternion.LookRotation(hit.normal));
                }
                else if (hit.transform.gameObject.tag == "sand")
                {
                    Instantiate(sandBulletEffect, hit.point + (hit.normal * floatInfrontOfWall), Quaternion.LookRotation(hit.normal));
                }
                else if (hit.transform.gameObject.tag == "woodNoHole")
                {
                    Instantiate(bulletEffectNoHolewood, hit.point + (hit.normal * floatInfrontOfWall), Quaternion.LookRotation(hit.normal));
                }
                Physics.Raycast(ray, out hit, bulletRange, ~ignoreLayers);
            }
        }
    }

    float HorizontalCrossHairAccuracy()
    {
        // The spread range is divided by the camera's pixel width to give a viewport offset. For
        // example, a random value of 40 on a 1600-wide camera gives 40 * 0.5 / 1600 = 0.0125.
        return Random.Range(shootingFactoryScript.GetMinHorizontalRange(), shootingFactoryScript.GetMaxHorizontalRange()) * 0.5f / fpsCam.pixelRect.width;
    }

    float VerticalCrossHairAccuracy()
    {
        return Random.Range(shootingFactoryScript.GetMinVerticalRange(), shootingFactoryScript.GetMaxVerticalRange()) * 0.5f / fpsCam.pixelRect.height;
    }

    void CheckAimColor(float bulletStrength)
    {
        // Stopping by name before restarting cancels an earlier flash, so every hit gets the full
        // 0.15 seconds.
        StopCoroutine("HitCursor");
        StartCoroutine("HitCursor", bulletStrength);
        
    }

    void ShowDamageUI(int damage,bool isHeadShot,GameObject otherPlayer)
    {
        GameObject UIToBeShown;
        // Headshots always use the headshot prefab. Body shots pick the shield or the direct
        // prefab from the target's networked shield value, where a missing key counts as zero.
        if (isHeadShot)
        {
            UIToBeShown = Instantiate(headShotUIDamage, canvas.transform);
        }
        else
        {
            object sheildObject;
            otherPlayer.GetComponent<PhotonView>().Owner.CustomProperties.TryGetValue(
                PlayerStatusFactory.sheildKeyNetwork,
                out sheildObject);
            sheildObject = sheildObject == null ? 0f : sheildObject;
            if ((float)sheildObject <= 0)
            {
                UIToBeShown = Instantiate(bodyShotDirectUIDamage, canvas.transform);
            }
            else
            {
                UIToBeShown = Instantiate(bodyShotShieldUIDamage, canvas.transform);
            }
        }
        // The text is placed above the target's on-screen position as seen by mainCamera.
        UIToBeShown.GetComponent<DamagingUI>().DealDamage(damage, otherPlayer.transform.position, mainCamera);
    }

    IEnumerator HitCursor(float transparentValue)
    {
        // The alpha equals the bullet strength, so distant hits give a fainter flash.
        Aim.color = new Color(hitAim.r, hitAim.b, hitAim.g, transparentValue);
        yield return new WaitForSeconds(0.15f);
        SetNormalAim();

    }

    IEnumerator DestroyObjectAfterFinishingSound(GameObject soundObject)
    {
        // Checks every frame until the AudioSource stops playing, and only then destroys the sound
        // object.
        yield return new WaitUntil(() =>
        {
            return !soundObject.GetComponent<AudioSource>().isPlaying;
        });
        Destroy(soundObject);
    }

    /// <summary>
    /// Public so that other scripts can reset the crosshair color, for example after stopping this
    /// component's coroutines.
    /// </summary>
    public void SetNormalAim()
    {
        Aim.color = normalAim;
    }
}
