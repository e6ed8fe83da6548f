/*
 * Holds the PlayerPrefs key for the saved nickname and a helper that wipes every saved preference.
 */
using UnityEngine;


namespace Com.Talmenex.MobileMultiplayerFps
{
    public class SavedValues : MonoBehaviour
    {

        public static string playerprefNickName = "NickName";


        public static void ClearAllSavedValues()
        {
            PlayerPrefs.DeleteAll();
        }


    }

}
