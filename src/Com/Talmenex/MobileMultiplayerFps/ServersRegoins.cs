/*
 * Fills a region dropdown with readable server names and maps the chosen name back to its Photon
 * region code. Start builds the map and passes its keys to the dropdown as options, and
 * GetCurrentServerCode looks up whatever text the dropdown currently shows.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Com.Talmenex.MobileMultiplayerFps
{

    public class ServersRegoins : DropDownUI
    {

        private Dictionary<string, string> serversRegoinMap = new Dictionary<string, string>();

        void Start()
        {
            base.Start();
            InitializeServers();
        }

        public string GetCurrentServerCode()
        {
            string regoinCode;

            // TryGetValue leaves the code null when the shown text is not one of the keys, so a
            // caller can get null back.
            serversRegoinMap.TryGetValue(GetDropdownCurrentTextValue(), out regoinCode);

            return regoinCode;

        }

        void InitializeServers()
        {
            serversRegoinMap.Add("Best Location", "best");
            serversRegoinMap.Add("Australia", "au");
            serversRegoinMap.Add("Canada, East", "cae");
            serversRegoinMap.Add("Chinese", "cn");
            serversRegoinMap.Add("Europe", "eu");
            serversRegoinMap.Add("India", "in");
            serversRegoinMap.Add("Japan", "jp");
            serversRegoinMap.Add("Russia", "ru");
            serversRegoinMap.Add("Russia, East", "rue");
            serversRegoinMap.Add("South America", "sa");
            serversRegoinMap.Add("South Korea", "kr");
            serversRegoinMap.Add("USA, East", "us");
            serversRegoinMap.Add("USA, West", "usw");

            SetOptions(new List<string>(serversRegoinMap.Keys));
        }



    }


}
