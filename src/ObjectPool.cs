/*
 * Keeps a pool of T components under a container: every T child, inactive ones too, is collected
 * up front, the first is cloned when more are needed, and items are shown via Initialize or hidden
 * by deactivating their GameObject. Set matches the pool to a whole data list, while Add fills one
 * inactive slot.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ObjectPool<T, P> where T:PoolObject<P>
{
    private List<T> items;
    private Transform container;

    public ObjectPool(Transform container) 
    {
        this.container = container;

        items = container.GetComponentsInChildren<T>(true).ToList();

        if (items.Count == 0)
        {
            Debug.LogError ("ObjectPool has no base object");
            return;
        }
    }

    public void Set(List<P> list)
    {
        int numberOfItems = list.Count;
        int numberOfLoadedItems = items.Count;

        int i = 0;
        for (; i < numberOfItems; i++) {

            if (i < numberOfLoadedItems) {
                T item = items [i];
                item.gameObject.SetActive (true);
                item.Initialize (list [i]);
            } else {
                CreateItem (list [i]);
            }
        }

        // Example: 3 pooled items and a 2-entry list reuse items 0 and 1, then this loop hides
        // item 2; a 5-entry list instead creates items 3 and 4.
        for (; i < numberOfLoadedItems; i++) {
            items [i].gameObject.SetActive (false);
        }
    }

    public T Add(P content)
    {
        foreach (T item in items)
        {
            if (!item.gameObject.activeSelf) 
            {
                item.Initialize (content);
                item.gameObject.SetActive (true);
                return item;
            }
        }
            
        return CreateItem(content);
    }
    
    private T CreateItem (P content)
    {
        GameObject newItem = GameObject.Instantiate (items [0].gameObject, container);
        newItem.transform.localScale = Vector3.one;
        T c = newItem.GetComponent<T>();
        c.Initialize (content);

        items.Add (c);
        return c;
    }

    public T Find(System.Func<T, bool> func)
    {
        foreach (T item in items)
        {
            if(func(item))
                return item;
        }

        return null;
    }

    public List<T> GetItems()
    {
        return items;
    }

    public int GetActiveItemCount() 
    {
        return items.Count (x => x.gameObject.activeSelf);
    }
}
