/*
 * Marker component: keeps its GameObject (and children) alive across Single scene loads. The match
 * tests look it up with FindObjectOfType<DontDestroyOnLoad>() to destroy it between runs.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    void Awake()
    {
        UnityEngine.Object.DontDestroyOnLoad(gameObject);
    }
}
