/*
 * Destroys its whole game object five seconds after Start.
 */
using UnityEngine;
using System.Collections;

public class SharkMurder : MonoBehaviour 
{
	
	private IEnumerator Start () 
	{
	
		yield return new WaitForSeconds(5);
		Destroy( this.gameObject );
	}
}
