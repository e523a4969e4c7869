using UnityEngine;

/// <summary>
/// A pickup that platforms carry. A class, not an interface, because Unity serializes only classes in
/// a List field.
/// </summary>
public class IPickup : MonoBehaviour
{
}
