/*
 * An abstract request that names what to load into memory: a Pano or a VideoPano, never both. It
 * also says whether the load runs asynchronously.
 */
using UnityEngine;
using JaltaTec;
using JaltaTec.Pano;

// Class derived from Request.  Used to load a Pano into memory.

public abstract class LoadPanoIntoMemoryRequest : Request<LoadPanoIntoMemoryResponse>
{
    #region Properties

    public Pano Pano { get; protected set; }

    public VideoPano VideoPano { get; protected set; }

    public bool IsOperationAsync { get; protected set; }

    #endregion


    #region Constructors

    /// <summary>
    /// Each constructor nulls the other target, so the non-null property shows which kind is being
    /// loaded.
    /// </summary>
    protected LoadPanoIntoMemoryRequest(Pano pano, bool async)
    {
        Pano = pano;
        VideoPano = null;
        IsOperationAsync = async;
    }

    protected LoadPanoIntoMemoryRequest(VideoPano videoPano, bool async)
    {
        Pano = null;
        VideoPano = videoPano;
        IsOperationAsync = async;
    }

    #endregion
}
