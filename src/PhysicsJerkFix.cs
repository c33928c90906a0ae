using UnityEngine;

/// <summary>
/// Empty component with no fields or methods; attaching it adds no behaviour.
/// </summary>
public class PhysicsJerkFix : MonoBehaviour
{

}
