/*
 * Moves the locally owned networked sphere with the arrow keys at one unit per second. Each move
 * sends the new position to the other players, whose SyncPosition sets it on their copies.
 */
using UnityEngine;
using TNet;

public class TestPlayerSphere : MonoBehaviour {

    private TNObject tnObject;
    private bool done = false;

    private void OnEnable()
    {
        tnObject = GetComponent<TNObject>();
    }

    void Update()
    {
        if (!done && tnObject.isMine)
        {
            // Each axis is -1, 0 or 1 times deltaTime. Left wins over right and down wins over up
            // when both keys are held.
            Vector3 positionChange = new Vector3(Input.GetKey(KeyCode.LeftArrow) ? -1.0f : (Input.GetKey(KeyCode.RightArrow) ? 1f : 0), Input.GetKey(KeyCode.DownArrow) ? -1f : (Input.GetKey(KeyCode.UpArrow) ? 1 : 0), 0) * Time.deltaTime;
            if (positionChange.x != 0 || positionChange.y != 0 || positionChange.z != 0)
            {
                transform.position += positionChange;
                // The local move happens either way, but the position is only sent while connected
                // and in a channel.
                if (NetworkManager.Instance.IsConnected && NetworkManager.Instance.IsInChannel)
                    NetworkManager.Instance.TNObjectSendMessage(false, NetworkManager.SendTarget.Others, false, null, tnObject, (int)RFC.SyncPosition, transform.position);
            }
        }
    }

    [TNet.RFC((int)RFC.SyncPosition), Beebyte.Obfuscator.Skip]
    private void SyncPosition(Vector3 position)
    {
        transform.position = position;
    }
    
}
