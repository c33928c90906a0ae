/*
 * Decides whether a group of renderers is drawn, based on how many referencers currently ask for
 * it to be shown. Each Show call changes that count, and the first time in a frame the count
 * disagrees with the current visibility, the object registers with ObjectVisibilityManager. The
 * manager later calls UpdateVisibility, which applies the change to every renderer. The overload
 * that takes an id needs allowSubObjectCulling, because only then does the id array exist; it
 * keeps up to MaxReferencers ids so that the same id is not counted twice.
 */
using UnityEngine;

public class ObjectVisibility : MonoBehaviour
{
    private const int MaxReferencers = 4;

    public Renderer[] renderers;
    public bool allowSubObjectCulling;
    public Bounds objectBounds;

    bool visible;
    int numVisibleReferencers = 0;
    private bool changedThisFrame;

    private int[] referencerIDs;

    private Transform thisTransform;

    void OnEnable()
    {
        thisTransform = GetComponent<Transform>();
        if(allowSubObjectCulling) {
            referencerIDs = new int[MaxReferencers];
        }
        // Applies the stored flag, which is false at first, so the renderers start hidden until a
        // referencer shows them.
        ShowRenderers(visible);
    }

    public void Show(bool showObject)
    {
        numVisibleReferencers += (showObject ? 1 : -1);
        // changedThisFrame lets the object register only once per frame; UpdateVisibility checks
        // the final count again, so a show followed by a hide in the same frame leaves things as
        // they were.
        if(!changedThisFrame) {
            if ((visible && numVisibleReferencers == 0) || (!visible && numVisibleReferencers > 0)) {
                changedThisFrame = true;
                ObjectVisibilityManager.ObjectChanged(this);
            }
        }
    }

    public void Show(bool showObject, int fromId)
    {
        bool fromIdFound = false;
        bool needShift = false;
        // Only occupied slots are scanned. Hiding a found id shifts the later ids one place left,
        // so ids [7,9,3] with 9 hidden become [7,3,...] and the count drops to 2.
        for(int i = 0; i < numVisibleReferencers; ++i) {
            if(referencerIDs[i] == fromId) {
                fromIdFound = true;
                
                if(!showObject && i != MaxReferencers-1) {
                    needShift = true;
                    referencerIDs[i] = referencerIDs[i+1];
                    continue;
                }
            }
            if(needShift && i != MaxReferencers-1) {
                referencerIDs[i] = referencerIDs[i+1];
            }
        }

        // A repeated show from a listed id, or a hide from an unlisted one, leaves the count
        // unchanged.
        if((fromIdFound && showObject) || (!fromIdFound && !showObject)) {
            return;
        }

        if(showObject) {
            referencerIDs[numVisibleReferencers] = fromId;
        }
        numVisibleReferencers += (showObject ? 1 : -1);
        

        if(!changedThisFrame) {
            if((visible && numVisibleReferencers == 0) || (!visible && numVisibleReferencers > 0)) {
                changedThisFrame = true;
                ObjectVisibilityManager.ObjectChanged(this);
            }
        }
    }

    public void UpdateBounds()
    {
        // Only the center follows the transform; the size stays as it was set.
        objectBounds.center = thisTransform.position;
    }

    public void UpdateVisibility()
    {
        // Clearing this flag lets the next Show in a later frame register again.
        changedThisFrame = false;
        if(visible) {
            if(numVisibleReferencers == 0) {
                visible = false;
                ShowRenderers(false);
            }
        } else {
            if(numVisibleReferencers > 0) {
                visible = true;
                ShowRenderers(true);
            }
        }
    }

    private void ShowRenderers(bool show)
    {
        int rendererCount = renderers.Length;
        for(int i = 0; i < rendererCount; ++i) {
            renderers[i].enabled = show;
        }
    }

    [ContextMenu("Add All Child Renderers")]
    public void AddAllChildRenderers()
    {
        renderers = GetComponentsInChildren<Renderer>();
    }

}
