/*
 * Shower tap action paired with the one above. On enable it looks up sibling ShowerTap_01 and the
 * shared particles. Pressing turns on water, steam and sound, with warm steam if the other tap is
 * already pressed and hot steam otherwise. Releasing always stops the steam, and stops the water
 * and sound only when the other tap is also off.
 */
using UnityEngine;

public class WorldButtonShowerTapHot : WorldButtonAction {
    /// <summary>
    /// Both colours are white and differ only in alpha, so mixed water shows fainter steam. The
    /// other tap action also uses these colours.
    /// </summary>
    public static Color ColorWarm = new Color(1, 1, 1, 0.3f);
    public static Color ColorHot = new Color(1, 1, 1, 0.9f);
    
    ParticleSystem waterParticles;
    ParticleSystem steamParticles;
    JALVIRIOSoundSource showerSound;
    WorldButton otherTap;
    

    void OnEnable(){
    	
    	Transform t = transform.parent.Find( "ShowerTap_01" );
    	if( t ){
    		otherTap = t.GetComponent<WorldButton>();
    	}
    	
    	Transform waterParticlesT = transform.parent.Find( "ShowerParticles/WaterParticles" );
    	if( waterParticlesT ){
    		waterParticles = waterParticlesT.GetComponent<ParticleSystem>();
    		showerSound = waterParticlesT.GetComponent<JALVIRIOSoundSource>();
    	}
    	
    	Transform steamParticlesT = transform.parent.Find( "ShowerParticles/SteamParticles" );
    	if( steamParticlesT ){
    		steamParticles = steamParticlesT.GetComponent<ParticleSystem>();
    	}
    }


    public override void DoPressAction()
    {
        // EmissionModule is a struct handle; setting enabled on the local copy still changes the
        // particle system.
        ParticleSystem.EmissionModule waterEmission, steamEmission;
        // turn on
        waterEmission = waterParticles.emission;
        waterEmission.enabled = true;
        steamEmission = steamParticles.emission;
        steamEmission.enabled = true;

        // For example, with the other tap pressed the steam uses alpha 0.3; alone it uses 0.9.
        steamParticles.startColor = otherTap.pressed ? ColorWarm : ColorHot;
        showerSound.SetSourceVolume(1);
    }
    
	public override void DoUnpressAction()
    {
        ParticleSystem.EmissionModule waterEmission, steamEmission;
        // turn off
        steamEmission = steamParticles.emission;
        steamEmission.enabled = false;
        // turn off if other tap is off
        if( ! otherTap.pressed ){
	        waterEmission = waterParticles.emission;
	        waterEmission.enabled = false;
	        showerSound.SetSourceVolume(0);
        }
	}

}
