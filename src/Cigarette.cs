/*
 * Sets a cigarette's glow by writing the intensity of its AdvancedLight.
 */
using UnityEngine;

public class Cigarette : MonoBehaviour
{
	public AdvancedLight advLight;

	public void SetGlow (float glow)
	{
		advLight.m_Intensity = glow;
	}
}
