/*
 * Rescales trail widths, and optionally the transform, whenever particleScale changes, in the
 * editor too. The ratio of the new scale to the old one is applied, so successive changes compound
 * to the set value.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EffectScaler : MonoBehaviour
{
    public float particleScale = 1.0F;

    public bool alsoScaleGameobject = true;

    float prevScale;

    void Start()
    {
        prevScale = particleScale;
    }

    void Update()
    {
        if (particleScale != prevScale)
        {
            // Example: going from 1 to 2 gives factor 2, then 2 to 3 gives 1.5, so the total is 3
            // times the start.
            float scaleFactor = particleScale / prevScale;
            ScaleShurikenSystems(scaleFactor);
            ScaleLegacySystems(scaleFactor);
            ScaleTrailRenderers(scaleFactor);
            if (alsoScaleGameobject)
                transform.localScale *= scaleFactor;
            prevScale = particleScale;
        }
    }

    private void ScaleShurikenSystems(float scaleFactor){

    }
    
    void ScaleLegacySystems(float scaleFactor)
    {        
    }


    private void ScaleTrailRenderers(float scaleFactor)
    {
        TrailRenderer[] allTrailRenderers = GetComponentsInChildren<TrailRenderer>();
        foreach (TrailRenderer trailRenderer in allTrailRenderers)
        {
            trailRenderer.startWidth *= scaleFactor;
            trailRenderer.endWidth *= scaleFactor;
        }
    }
}
