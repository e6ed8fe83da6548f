/*
 * Destroys the GameObject it sits on when Start runs, removing it from the scene.
 */
using UnityEngine;

namespace Photon.Chat.UtilityScripts
{
    /// <summary>
    /// Simple class to destroy a gameobject on Start()
    /// </summary>
    public class OnStartDelete : MonoBehaviour
    {
        void Start()
        {
            Destroy(gameObject);
        }
    }
}
