/*
 * Shower tap action. On enable it looks up the sibling tap ShowerTap_02 and the shared water and
 * steam particles under the parent. Pressing starts the water and sound and sets the steam to the
 * warm colour. Releasing stops the water and sound only if the other tap is also off, and always
 * resets the steam to the hot colour.
 */
using UnityEngine;

public class WorldButtonShowerTapCold : WorldButtonAction {
    ParticleSystem waterParticles;
    ParticleSystem steamParticles;
    JALVIRIOSoundSource showerSound;
    WorldButton otherTap;
    
    void OnEnable(){
    	
    	Transform t = transform.parent.Find( "ShowerTap_02" );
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
        // turn on
        ParticleSystem.EmissionModule waterEmission = waterParticles.emission;
        waterEmission.enabled = true;
        
        // Steam emission is left as the other tap set it; only its colour changes, to the fainter
        // warm alpha of 0.3.
        steamParticles.startColor = WorldButtonShowerTapHot.ColorWarm;
        
        showerSound.SetSourceVolume(1);
    }
    
	public override void DoUnpressAction()
    {
		// turn off if other tap is off
        if( ! otherTap.pressed ){
	        ParticleSystem.EmissionModule waterEmission = waterParticles.emission;
	        waterEmission.enabled = false;
	        showerSound.SetSourceVolume(0);
    	}
    	
    	// The steam colour returns to alpha 0.9 whether or not the other tap is running.
    	steamParticles.startColor = WorldButtonShowerTapHot.ColorHot;
    	
	}

}
