/*
 * Hides the GameObject this component is on when SetActiveFalse is called.
 */
using UnityEngine;

public class CrownUI : MonoBehaviour
{
    public void SetActiveFalse()
    {
        gameObject.SetActive(false);
    }
}
