/*
 * Keeps a stack of INavigatable objects that hold input focus, with the most recent one on top.
 * Update sends an Escape key release to the top entry, and CloseAllPanels force-closes every Panel
 * in the stack. A Single scene load clears the stack, while additive loads keep it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class FocusController : Singleton<FocusController>
{
    readonly List<INavigatable> stack = new List<INavigatable>();

    public override void Awake()
    {
        base.Awake();
        SceneManager.sceneLoaded += SceneLoaded;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        SceneManager.sceneLoaded -= SceneLoaded;
    }

    private void SceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        if(loadSceneMode == LoadSceneMode.Single)
        {
            stack.Clear();
        }
    }

    public void Push(INavigatable focusObj)
    {
        // Pushing the object already on top is ignored, but an object lower down can be added
        // again: pushing A, B, A gives three entries.
        if (stack.Count == 0 || stack[stack.Count - 1] != focusObj)
        {
            stack.Add(focusObj);
        }
    }

    public void Remove(INavigatable focusObj)
    {
        // List.Remove drops only the first match counting from the bottom, so for A, B, A removing
        // A leaves B, A.
        stack.Remove(focusObj);
    }

    public int GetStackSize()
    {
        return stack.Count;
    }

    public INavigatable GetLastNavigatable()
    {
        return stack.Count > 0 ? stack[stack.Count - 1] : null;
    }

    public bool Contains(INavigatable navigatable)
    {
        return stack.Contains(navigatable);
    }

    public void CloseAllPanels()
    {
        // A copy is iterated so that changes to the stack during ForceClose cannot disturb the
        // loop.
        INavigatable[] stackCopy = stack.ToArray();

        foreach (INavigatable navigatable in stackCopy)
        {
            if(navigatable is Panel)
            {
                ((Panel) navigatable).ForceClose();
            }
        }
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && stack.Count > 0)
        {
            stack[stack.Count - 1].HandleNavigationBack();
        }
    }
}
