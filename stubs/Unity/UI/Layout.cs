// Stand-in for the layout and scrolling parts of Unity UI (UnityEngine.UI): ScrollRect,
// LayoutElement, LayoutGroup and GridLayoutGroup. No layout is computed; they keep their values.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private Vector2 m_NormalizedPosition;

        public RectTransform content;
        public bool horizontal = true;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set
            {
                // Here a changed value is stored and onValueChanged fires at once, whereas Unity's
                // setter moves content and reports the change later from LateUpdate.
                if (m_NormalizedPosition.x != value.x || m_NormalizedPosition.y != value.y)
                {
                    m_NormalizedPosition = value;
                    onValueChanged.Invoke(m_NormalizedPosition);
                }
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1;
        public float preferredHeight = -1;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public int constraintCount = 2;
    }
}
