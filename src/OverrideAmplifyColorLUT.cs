/*
 * Picks a colour lookup texture and a post-processing profile for the active scene by name, then
 * applies them to this object's effect components. It runs on enable, in the editor as well
 * because of ExecuteInEditMode.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.PostProcessing.Utilities;
using ScionEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class OverrideAmplifyColorLUT : MonoBehaviour {
    public Texture2D normalLUT;
    public PostProcessingProfile normalPostProfile;
    public Texture2D[] lutTextures;
    public PostProcessingProfile[] postProfiles;

    void OnEnable() {
        FindAndSetLUT();
    }

    public void FindAndSetLUT() {
        if(lutTextures != null) {
            Texture2D lutTexture = null;
            PostProcessingProfile postProfile = normalPostProfile;
            string activeSceneName = null;
            activeSceneName = SceneManager.GetActiveScene().name;
            // Strips the mode suffix so both variants share one entry, e.g. Level1-Challenge
            // becomes Level1; Replace removes every occurrence, not only the ending.
            if(activeSceneName.EndsWith("-Challenge"))
                activeSceneName = activeSceneName.Replace("-Challenge", string.Empty);
            if(activeSceneName.EndsWith("-Standard"))
                activeSceneName = activeSceneName.Replace("-Standard", string.Empty);
            for(int i = lutTextures.Length, count = 0; count < i; count++) {
                // Textures must match the stripped name exactly; the first match wins.
                if(activeSceneName == lutTextures[count].name) {
                    lutTexture = lutTextures[count];
                    break;
                }
            }
            for(int i = postProfiles.Length, count = 0; count < i; count++) {
                // Profiles only need a name ending with the stripped scene name, so the first such
                // profile in array order is used.
                if(postProfiles[count].name.EndsWith(activeSceneName)) {
                    postProfile = postProfiles[count];
                    break;
                }
            }
            // Didn't find a texture specific to the scene so just make it neutral
            if(lutTexture == null) {
                lutTexture = normalLUT;
            }
            ScionPostProcess pp = GetComponent<ScionPostProcess>();
            if(pp) {
                pp.colorGradingTex1 = lutTexture;
            }
            PostProcessingController ppc = GetComponent<PostProcessingController>();
            // The profile is applied only in play mode and only when a PostProcessingController
            // exists; PostProcessingBehaviour and CameraEffects must then be present too.
            if(ppc && Application.isPlaying) {
                GetComponent<PostProcessingBehaviour>().profile = postProfile;
                GetComponent<CameraEffects>().SetDefaultProfile(postProfile);
            }
        }
    }
}
