/*
 * Holds shadow-on and shadow-off materials and a layer option; it runs at maintenance order 1 with
 * an empty RunMaintenance.
 */
using UnityEngine;

public class MaterialShadowsMaintainer : LevelMaintainer
{
	public Material[] shadowsOn;
	public Material[] shadowsOff;
	
	public bool setShadowsOffLayerMask;
	public SingleUnityLayer shadowsOffLayerMask;
	
    public override int Order { get { return 1; } }
	
	public override void RunMaintenance ()
	{
	}
}
