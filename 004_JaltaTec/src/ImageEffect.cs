/*
 * Blits each rendered camera image through the assigned material, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ImageEffect : MonoBehaviour
{
    public Material mat;
    void OnRenderImage(RenderTexture source ,RenderTexture dest)
    {
        Graphics.Blit(source,dest,mat);
    }
}
