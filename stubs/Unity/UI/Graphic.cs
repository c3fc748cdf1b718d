// Stand-in for the graphics of Unity UI (UnityEngine.UI): Graphic, MaskableGraphic, Image and
// GraphicRaycaster. Nothing is drawn; each keeps the values the game sets and reads.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public virtual Material material { get; set; }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float m_FillAmount = 1f;

        public Sprite sprite;

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
