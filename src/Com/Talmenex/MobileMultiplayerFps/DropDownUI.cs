/*
 * Links a Unity Dropdown on the same object to the network manager's max-player setting. Start
 * selects index 4 and then subscribes, and each later change sends the chosen index plus one to
 * MaxPlayersDropDownValueChanged. SetOptions swaps in a new option list and rebuilds the dropdown,
 * and the getters read back the current index or its text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Com.Talmenex.MobileMultiplayerFps
{
    [RequireComponent(typeof(Dropdown))]
    public class DropDownUI : MonoBehaviour
    {
        // refrence to call networkpun manager methods
        [SerializeField] private NetworkManager networkManagerScript;

        /// dropdown options and current options selected
        Dropdown dropdown;
        int index;
        List<string> dropDownOptions = new List<string>();



        protected void Start()
        {
            dropdown = gameObject.GetComponent<Dropdown>();

            index = 4;
            // Set before the listener is added, so this default is not sent to the network
            // manager.
            dropdown.value = index;


            dropdown = GetComponent<Dropdown>();



            /// updates maxplayer property whenever the dropdown option is changes
            dropdown.onValueChanged.AddListener(delegate
            {
                DropDownOnValueChange(dropdown);
            });
        }


        private void DropDownOnValueChange(Dropdown changeddropdown)
        {
            // Index to player count: index 0 sends 1, index 4 sends 5.
            networkManagerScript.MaxPlayersDropDownValueChanged((byte)(changeddropdown.value + 1));
        }

        public int GetDropdownCurrentIndex()
        {
            return dropdown.value;
        }

        public string GetDropdownCurrentTextValue()
        {
            return dropDownOptions[dropdown.value];
        }

        public void SetDropdownCurrentIndex(int newIndex)
        {
            // Out-of-range indices are ignored; with 3 options, 3 or -1 changes nothing.
            if (newIndex >= 0 && (newIndex < dropdown.options.Count))
            {
                dropdown.value = newIndex;
            }
        }
        public void SetOptions(List<string> options)
        {
            // An empty list leaves the current options in place.
            if (options.Count > 0)
            {
                dropDownOptions = options;

                populateList();
            }
        }

        private void populateList()
        {
            dropdown.ClearOptions();
            dropdown.AddOptions(dropDownOptions);
        }
    }
}
