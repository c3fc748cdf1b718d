// Stand-in for the controls of Unity UI (UnityEngine.UI): Selectable, Button, Toggle and
// ToggleGroup. A click arrives through IPointerClickHandler (ExecuteEvents) or by invoking onClick.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        public virtual bool IsInteractable()
        {
            // CanvasGroups are ignored here, whereas Unity's Selectable also becomes
            // non-interactable when a parent CanvasGroup disallows interaction.
            return interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn;
        private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (m_Group != null)
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn && IsActive())
                    {
                        m_Group.NotifyToggleOn(this);
                    }
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        // As in Unity: a toggle in a group that does not allow switching off stays on, and turning
        // one on turns the others of its group off (their callbacks run first).
        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (m_Group != null && IsActive())
            {
                m_Group.RegisterToggle(this);
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff;

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
            {
                m_Toggles.Add(toggle);
            }
        }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // This stub does not check that toggle belongs to this group and switches the other
            // members off anyway, whereas Unity throws ArgumentException when toggle is not
            // registered with the group.
            foreach (Toggle other in Members())
            {
                if (other != toggle)
                {
                    if (sendCallback)
                    {
                        other.isOn = false;
                    }
                    else
                    {
                        other.SetIsOnWithoutNotify(false);
                    }
                }
            }
        }

        public bool AnyTogglesOn()
        {
            return Members().Exists(t => t.isOn);
        }

        // Live toggles that still point at this group (clones may copy the list).
        private List<Toggle> Members()
        {
            m_Toggles.RemoveAll(t => t == null || t.group != this);
            return new List<Toggle>(m_Toggles);
        }
    }
}
