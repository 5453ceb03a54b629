/*
 * Empty component; adding it to an object changes no behavior.
 */
using UnityEngine;

public class PSVRPostReprojection : MonoBehaviour
{
}
