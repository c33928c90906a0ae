using UnityEngine;
/// <summary>
/// Use this for starting specific events
/// </summary>
public class WorldButtonAction : MonoBehaviour {

    /// <summary>
    /// This is called when the button is enabled to allow the buttonAction to get relevent components on the button that it needs
    /// </summary>
    /// <param name="worldButton"></param>
    public virtual void Init(WorldButton worldButton)
    {
    }

    /// <summary>
    /// Do something when the button is pressed
    /// </summary>
    public virtual void DoPressAction()
    {
    }

    /// <summary>
    /// Do something when the button is unpressed
    /// </summary>
    public virtual void DoUnpressAction()
    {
    }
}
