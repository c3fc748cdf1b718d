// Stand-in for Coffee UI Extensions (Coffee.UIExtensions). The game imports the namespace only;
// the shiny effect component is here to make it exist and does nothing.
using UnityEngine;

namespace Coffee.UIExtensions
{
    public class UIShiny : MonoBehaviour
    {
    }
}
