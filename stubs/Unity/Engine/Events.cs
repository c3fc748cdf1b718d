// Stand-in for part of the Unity engine: UnityEngine.Events (UnityEvent and UnityAction).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Unity also declares UnityAction and UnityEvent with three and four arguments; this stub
    /// stops at two.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();

        /// <summary>
        /// The first listeners are the persistent ones, which a scene wires in Unity's inspector:
        /// they run first, and RemoveListener and RemoveAllListeners leave them, as in Unity.
        /// </summary>
        internal int persistentCount;

        protected void AddPersistentDelegate(Delegate d)
        {
            listeners.Insert(persistentCount++, d);
        }

        protected void AddDelegate(Delegate d)
        {
            if (d != null)
            {
                listeners.Add(d);
            }
        }

        protected void RemoveDelegate(Delegate d)
        {
            if (d == null)
            {
                return;
            }
            // Only the last matching runtime listener is removed here, whereas Unity's
            // RemoveListener drops every runtime listener with the same target and method.
            int i = listeners.FindLastIndex(x => x.Equals(d));
            if (i >= persistentCount)
            {
                listeners.RemoveAt(i);
            }
        }

        public void RemoveAllListeners()
        {
            listeners.RemoveRange(persistentCount, listeners.Count - persistentCount);
        }

        // Used by Instantiate: a copy whose listeners on template objects are bound to the clone's objects.
        internal UnityEventBase CloneWith(Func<object, object> remapTarget)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.persistentCount = persistentCount;
            foreach (Delegate d in listeners)
            {
                object target = d.Target;
                object mapped = target == null ? null : remapTarget(target);
                if (target != null && !ReferenceEquals(mapped, target) && !d.Method.IsStatic)
                {
                    copy.listeners.Add(Delegate.CreateDelegate(d.GetType(), mapped, d.Method));
                }
                else
                {
                    copy.listeners.Add(d);
                }
            }
            return copy;
        }

        public override string ToString()
        {
            return base.ToString() + " " + GetType().FullName;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        /// <summary>Stand-in only: a listener as the scene sets it in the inspector.</summary>
        public void AddPersistentListener(UnityAction call)
        {
            AddPersistentDelegate(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveDelegate(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in listeners.ToArray())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in listeners.ToArray())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in listeners.ToArray())
            {
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }
}
