/*
 * Moves a bullet in a straight line from a start to an end point, then removes its visible part
 * and destroys the whole object two seconds later. Setup must be called first to set the path and
 * a rate of 5, so the trip takes 0.2 seconds.
 */
using UnityEngine;
using System.Collections;

public class SniperBullet : MonoBehaviour
{
    Vector3 startPosition;
    Vector3 endPosition;
    public GameObject bulletSubobject;
    float t;
    /// <summary>
    /// Progress per second along the path; without Setup it stays 1 and a trip would last one
    /// second.
    /// </summary>
    float timeS = 1;

    public void Setup(Vector3 startPos, Vector3 endPos)
    {
        startPosition = startPos;
        endPosition = endPos;
        timeS = 5;
        transform.position = startPos;
        transform.LookAt(endPosition);
    }

	void Update()
    {
        t += Time.deltaTime * timeS;
        // Clamping makes t reach exactly 1, which the equality check below relies on.
        t = Mathf.Clamp01(t);
        transform.position = Vector3.Lerp(startPosition, endPosition, t);
        if(t == 1)
        {
            StartCoroutine(DoDestroy());
        }
    }

    IEnumerator DoDestroy()
    {
        // The visible bullet goes at once, while the rest of the object stays two more seconds
        // before it is destroyed.
        Destroy(bulletSubobject);
        yield return new WaitForSeconds(2);
        Destroy(gameObject);
    }
}
