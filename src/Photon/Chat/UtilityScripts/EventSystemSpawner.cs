/*
 * At Start, creates an EventSystem with a StandaloneInputModule when none is found, so pointer
 * events reach the scene's UI.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Photon.Chat.UtilityScripts
{
    /// <summary>
    /// Helper component that instantiates an EventSystem when the scene has none.
    /// </summary>
    public class EventSystemSpawner : MonoBehaviour
    {
        /// <summary>
        /// Just start up Code
        /// </summary>
        private void Start()
        {
            // FindObjectOfType ignores inactive objects, so a disabled EventSystem still leads to
            // a new one being made.
            if (FindObjectOfType<EventSystem>() == null)
            {
                GameObject eventSystem = new GameObject("EventSystem");
                eventSystem.AddComponent<EventSystem>();
                eventSystem.AddComponent<StandaloneInputModule>();
            }
        }
    }
}
