// Stand-in for the DarkTonic MasterAudio asset: PlaySound logs the sound's name, as there is no audio device.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio
    {
        public static void PlaySound(string sType)
        {
            Debug.Log("MasterAudio.PlaySound: " + sType);
        }
    }
}
