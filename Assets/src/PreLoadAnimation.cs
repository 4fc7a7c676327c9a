/*
 * Scene-loading helper: hides the loading scene, shows the intro scene and then shows retention
 * through a RetentionDisplayer on the same object. It also sets the terrestial object's Animator
 * flag "toLoad" and stops either warp-speed particle system that is still playing.
 */
using UnityEngine;

public class PreLoadAnimation : MonoBehaviour
{
    public GameObject introScene;

    public GameObject loadingScene;

    public GameObject terrestialObject;

    private Animator anim;

    public ParticleSystem warpSpeedInner;

    public ParticleSystem warpSpeedOuter;

    private RetentionDisplayer _retentionDisplayer;


    void Start()
    {
        // anim and _retentionDisplayer are set here, so the public methods rely on Start having
        // run.
        _retentionDisplayer = gameObject.GetComponent<RetentionDisplayer>();
        anim = terrestialObject.GetComponent<Animator>();
    }

     public void LoadIntroLevel()
     {
        loadingScene.SetActive(false);
        introScene.SetActive(true);
        _retentionDisplayer.DisplayRetention();

     }

     public void SetTerrestialObjectsLoad()
     {
             anim.SetBool("toLoad", true);
     }

     public void ModifyParticleSystem()
     {
         if (warpSpeedOuter.isPlaying)
         {
             warpSpeedOuter.Stop();
         }
         if (warpSpeedInner.isPlaying)
         {
             warpSpeedInner.Stop();
         }
     }

   
}
