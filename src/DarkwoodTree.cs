/*
 * Empty component class with no fields or behaviour of its own.
 */
using UnityEngine;

public class DarkwoodTree : MonoBehaviour
{


}
