/*
 * An item of an ObjectPool<T, P>: the pool activates a free item (or clones the first one) and
 * fills it with one piece of content through Initialize.
 */
using UnityEngine;

public abstract class PoolObject<P> : MonoBehaviour
{
    public abstract void Initialize(P content);
}
