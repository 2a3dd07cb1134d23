/*
 * Stand-in for NahimicAPILib, the audio driver's COM API. The controller keeps the current audio
 * profile among Music, Gaming, Movie and Communication, answers for it, changes it when asked and
 * tells every registered client. Only the members the widget calls are here.
 */
using System;
using System.Collections.Generic;

namespace NahimicAPILib
{
    public interface INahimicNotifierClient
    {
        void OnProfileChanged(string sName);

        void OnGlobalFxChanged(bool bState);
    }

    public class NahimicAppObject
    {
    }

    public class NahimicController
    {
        private static readonly string[] Profiles = { "Music", "Gaming", "Movie", "Communication" };
        private readonly List<INahimicNotifierClient> clients = new List<INahimicNotifierClient>();
        private string current = Profiles[0];

        public void RegisterNotifierClient(INahimicNotifierClient client)
        {
            clients.Add(client);
        }

        public void GetAllProfiles(out Array aProfiles, out int aListSize)
        {
            aProfiles = (string[])Profiles.Clone();
            aListSize = Profiles.Length;
        }

        public void GetCurrentProfile(out string sName)
        {
            sName = current;
        }

        /// <summary>
        /// A name that is not one of the profiles is refused, as the driver refuses it.
        /// </summary>
        public void SetCurrentProfile(string sName)
        {
            if (Array.IndexOf(Profiles, sName) < 0)
                throw new ArgumentException("Unknown audio profile: " + sName, "sName");
            current = sName;
            foreach (INahimicNotifierClient client in clients)
                client.OnProfileChanged(sName);
        }
    }
}
