/*
 * Drives the main menu, spawning a steak prefab at random intervals and handling the start and
 * quit buttons. StartGame resets the global EntityManager flags before loading the game scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class Menu : MonoBehaviour
{
	public GameObject steak;
	
	/// <summary>
	/// Static, so it keeps its value across scene loads and is false for every visit after the
	/// first.
	/// </summary>
	private static bool FirstTimeInMenu = true;
	
	void OnEnable()
	{
	}
	
	IEnumerator Start ()
	{
		if(FirstTimeInMenu)
		{
		}
		FirstTimeInMenu = false;
		
		while(enabled)
		{
			yield return new WaitForSeconds(Random.Range(1.5f, 4f));
			// Spawns within ±2 units on x, 0 to 1 up and ±1 on z of the menu object, with a fully
			// random rotation.
			Instantiate(steak, transform.position + new Vector3(Random.Range(-2f, 2f), Random.Range(0f, 1f), Random.Range(-1f, 1f)), Quaternion.Euler(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f)));
		}
	}
	
	public void StartGame()
	{
		EntityManager.EveryoneIsAngry = false;
		EntityManager.EveryoneIsLooking = false;
		EntityManager.FirstRun = true;
		SceneManager.LoadScene("AttackTest");
	}
	
	public void Quit()
	{
		Application.Quit();
	}
	
	public void Greenlight()
	{
		Application.OpenURL("http://studio.example/paintthetownred/greenlight");
	}
}
