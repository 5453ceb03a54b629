/*
 * A Unity component that stores a single URL string on its GameObject.
 */
using UnityEngine;

public class BakedNavItem : MonoBehaviour 
{
    public string Url;
}
