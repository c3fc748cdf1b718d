// Stand-in for Master Audio (DarkTonic.MasterAudio). The game imports the namespace only, so the
// class is here to make it exist; no member is called.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
    }
}
