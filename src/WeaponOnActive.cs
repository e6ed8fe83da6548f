/*
 * Declares one abstract hook that each subclass implements for weapon activation.
 */
using UnityEngine;

public abstract class WeaponOnActive : MonoBehaviour
{
    public abstract void SettingWeaponOnActivate();
}
