/*
 * Switches between two weapons in two steps. A key press stores the chosen weapon as nextWeapon
 * and sets the take-out flag on the weapon still held. Entering the take-out animation state then
 * calls DeActivateValues and SetNewWeapon, which hide the old weapon, show the new one and clear
 * nextWeapon. The scroll wheel is only tracked and logged here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeaponChanger : MonoBehaviour
{
    [Header("Weapon 1")]
    [SerializeField] private GameObject weapon1;
    [SerializeField] private KeyCode chooseWeapon1;
    [SerializeField] private GameObject bulletCountWeapon1;
    [SerializeField] private GameObject bulletSpawnerWeapon1;

    [Header("Weapon 2")]
    [SerializeField] private GameObject weapon2;
    [SerializeField] private KeyCode chooseWeapon2;
    [SerializeField] private GameObject bulletCountWeapon2;
    [SerializeField] private GameObject bulletSpawnerWeapon2;
    
    
    /// <summary>
    /// currentWeapon is the one shown; nextWeapon stays null except between a key press and
    /// SetNewWeapon.
    /// </summary>
    private GameObject currentWeapon;
    private GameObject nextWeapon;

    private float mouseWheel;
    void Start()
    {
        SetWeaponOnStart();
        // Stores the scroll value so CheckGunPick logs only when it changes.
        mouseWheel = Input.mouseScrollDelta.y;
    }

    // Update is called once per frame
    void Update()
    {
        CheckGunPick();
    }

    public void CheckGunPick()
    {
        if (Input.GetKeyDown(chooseWeapon1))
        {
            print("weapon1");
            // Pressing the key for the weapon already out does nothing, and a second press before
            // the swap just overwrites nextWeapon.
            if (weapon1 != currentWeapon)
            {
                PrepareNewWeapon(weapon1);
                // The flag is set on the weapon still held, so the take-out plays before the swap.
                currentWeapon.GetComponent<AnimationControllerFactory>().SetWeaponTakeOut(true);
            }
        }else if (Input.GetKeyDown(chooseWeapon2))
        {
            print("weapon2");
            if (weapon2 != currentWeapon)
            {
                PrepareNewWeapon(weapon2);
                currentWeapon.GetComponent<AnimationControllerFactory>().SetWeaponTakeOut(true);
            }
        }
        
        if (Input.mouseScrollDelta.y != mouseWheel)
        {
            mouseWheel = Input.mouseScrollDelta.y;
            print("Current mouse wheel : " + mouseWheel);
        }
    }

    public void SetNewWeapon()
    {
        // Must follow a key press that set nextWeapon; otherwise nextWeapon is null here.
        currentWeapon.SetActive(false);
        nextWeapon.SetActive(true);
        currentWeapon = nextWeapon;
        ResetNextWeapon();
    }

    public void DeActivateValues()
    {
        // Resets both weapons, not just the outgoing one. It hides both counters and spawners,
        // stops spawner coroutines, returns aim to normal, clears isReloading and marks each gun
        // as being set up.
        bulletCountWeapon1.SetActive(false);
        bulletSpawnerWeapon1.SetActive(false);
        weapon1.gameObject.GetComponent<ShootingFactory>().isReloading = false;
        bulletSpawnerWeapon1.GetComponent<BulletFactory>().StopAllCoroutines();
        bulletSpawnerWeapon1.GetComponent<BulletFactory>().SetNormalAim();
        // isReloading is cleared first so that an empty weapon passes the check and starts its
        // reload animation.
        weapon1.gameObject.GetComponent<ShootingFactory>().ReloadWhenEmpty();
        weapon1.gameObject.GetComponent<ShootingFactory>().SetSettingGunUp(true);
        
        bulletCountWeapon2.SetActive(false);
        bulletSpawnerWeapon2.SetActive(false);
        weapon2.gameObject.GetComponent<ShootingFactory>().isReloading = false;
        bulletSpawnerWeapon2.GetComponent<BulletFactory>().StopAllCoroutines();
        bulletSpawnerWeapon2.GetComponent<BulletFactory>().SetNormalAim();
        weapon2.gameObject.GetComponent<ShootingFactory>().ReloadWhenEmpty();
        weapon2.gameObject.GetComponent<ShootingFactory>().SetSettingGunUp(true);
    }
    private void PrepareNewWeapon(GameObject toBeActivatedWeapon)
    {
        nextWeapon = toBeActivatedWeapon;
    } 

    private void ResetNextWeapon()
    {
        nextWeapon = null;
    }

    private void SetWeaponOnStart()
    {
        weapon1.SetActive(true);
        weapon2.SetActive(false);
        currentWeapon = weapon1;
        ResetNextWeapon();
    }

    private IEnumerator ToggleWeapons(int additionalIndex)
    {
        
        yield return new WaitForSeconds(0.1f);
        mouseWheel = Input.mouseScrollDelta.y;
    }

}
