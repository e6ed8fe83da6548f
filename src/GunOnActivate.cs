/*
 * Prepares a gun when its weapon becomes active. It shows the ammo display and bullet spawner and
 * clears the reloading flag. It stops the spawner's coroutines before resetting the crosshair
 * color, so a pending hit flash cannot overwrite that color. Last, it asks the gun to reload if it
 * is empty.
 */
using UnityEngine;
using Photon.Pun;

public class GunOnActivate : WeaponOnActive
{
    [SerializeField]
    private GameObject gun;
    [SerializeField]
    private GameObject ammoCount;
    [SerializeField]
    private GameObject bulletSpawner;

    public override void SettingWeaponOnActivate()
    {
        ammoCount.SetActive(true);
        bulletSpawner.SetActive(true);
        gun.gameObject.GetComponent<ShootingFactory>().isReloading = false;
        bulletSpawner.GetComponent<BulletFactory>().StopAllCoroutines();
        bulletSpawner.GetComponent<BulletFactory>().SetNormalAim();
        gun.gameObject.GetComponent<ShootingFactory>().ReloadWhenEmpty();
    }
}
