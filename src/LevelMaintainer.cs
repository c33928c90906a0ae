using UnityEngine;
using System;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class LevelMaintainer : MonoBehaviour
{
	[ContextMenu ("Run Maintenance")]
	public void EditorRunMaintenance(){
		RunMaintenance();
	}

    public virtual void RunMaintenance()
	{

	}

	public virtual int Order{
		get{ return 0;}}

	public static void SetAdvancedLightStaticInfo()
	{
		AdvancedLight[] advancedLights = FindObjectsOfType<AdvancedLight>();
		for (int i = 0; i < advancedLights.Length; ++i)
		{
			advancedLights[i].wontMove = advancedLights[i].gameObject.isStatic;
		}
	}

    public static void RegisterTNObjects()
    {
    }
}

public class StaticMaintainer : LevelMaintainer
{
    [Flags]
    public enum StaticEditorFlags {
        LightmapStatic								= 0x01,
	    /// <summary>
	    ///   <para>Marks the renderers as contributing occlusion.</para>
	    /// </summary>
	    OccluderStatic								= 0x02,
	    /// <summary>
	    ///   <para>Marks the renderers to be put into static batches.</para>
	    /// </summary>
	    BatchingStatic								= 0x04,
	    NavigationStatic								= 0x08,
	    OccludeeStatic								= 0x10,
	    /// <summary>
	    ///   <para>GameObject contributes to OffMeshLink generation.</para>
	    /// </summary>
	    OffMeshLinkGeneration							= 0x20,
	    /// <summary>
	    ///   <para>GameObject contributes to reflection probe generation.</para>
	    /// </summary>
	    ReflectionProbeStatic							= 0x40

    }

    public const int AllStaticFlags = (int)StaticEditorFlags.LightmapStatic
        | (int)StaticEditorFlags.OccluderStatic
        | (int)StaticEditorFlags.BatchingStatic
        | (int)StaticEditorFlags.NavigationStatic
        | (int)StaticEditorFlags.OccludeeStatic
        | (int)StaticEditorFlags.OffMeshLinkGeneration
        | (int)StaticEditorFlags.ReflectionProbeStatic;

    public const int StaticDefaultLayer = 30;

    public StaticEditorFlags staticFlags = StaticEditorFlags.LightmapStatic | StaticEditorFlags.OccluderStatic 
        | StaticEditorFlags.BatchingStatic | StaticEditorFlags.NavigationStatic | StaticEditorFlags.OccludeeStatic 
        | StaticEditorFlags.OffMeshLinkGeneration | StaticEditorFlags.ReflectionProbeStatic;

    public LayerMask desiredLayer = StaticDefaultLayer;

    public override void RunMaintenance()
    {

    }

    public int DesiredLayer(GameObject go)
    {
        StaticMaintainer parentMaintainer = go.GetComponentInParent<StaticMaintainer>();
        if (!parentMaintainer)
        {
            parentMaintainer = this;
        }
        return parentMaintainer.desiredLayer;
    }

    public int DesiredFlags(GameObject go)
    {
        StaticMaintainer parentMaintainer = go.GetComponentInParent<StaticMaintainer>();
        if (!parentMaintainer)
        {
            parentMaintainer = this;
        }
       
        int flags = (int)parentMaintainer.staticFlags;
      
        return flags;
    }

}
