// Stand-in for part of the Unity engine: Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return ReferenceEquals(owner, null) ? null : owner.transform; }
        }

        public override string name
        {
            get { return ReferenceEquals(owner, null) ? base.name : owner.name; }
            set
            {
                if (ReferenceEquals(owner, null))
                {
                    base.name = value;
                }
                else
                {
                    owner.name = value;
                }
            }
        }

        public T GetComponent<T>()
        {
            return ReferenceEquals(owner, null) ? default(T) : owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return ReferenceEquals(owner, null) ? default(T) : owner.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return ReferenceEquals(owner, null) ? new T[0] : owner.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return ReferenceEquals(owner, null) ? default(T) : owner.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                EngineLoop.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && !ReferenceEquals(owner, null) && owner.activeInHierarchy && IsAlive; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state kept by the engine loop.
        internal bool awoken;
        internal bool started;
        internal bool onEnableCalled;
        internal bool destroyCalled;

        public MonoBehaviour()
        {
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!ReferenceEquals(owner, null) && !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                // Unity logs this error and returns null; this stub returns a Coroutine that is
                // already marked done.
                return new Coroutine(null, routine, true);
            }
            return CoroutineRunner.Start(this, routine);
        }

        public void Invoke(string methodName, float time)
        {
            Invoker.Add(this, methodName, time, -1f);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
