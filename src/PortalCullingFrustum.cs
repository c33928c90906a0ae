/*
 * Holds a frustum's planes, either six new ones or the array it is given.
 */
using UnityEngine;

public class PortalCullingFrustum
{
    public Plane[] planes;
    public PortalCullingFrustum()
    {
        planes = new Plane[6];
    }
    public PortalCullingFrustum(Plane[] planes)
    {
        this.planes = planes;
    }
}
