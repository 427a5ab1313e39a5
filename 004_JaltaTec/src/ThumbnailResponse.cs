/*
 * Carries one thumbnail job's outcome, its success flag and detected pano type, back to callers.
 */
using JaltaTec.Pano;

public class ThumbnailResponse
{
    public bool IsOperationSuccessful { get; protected set; }

    public PanoType PanoType { get; protected set; }

    public ThumbnailResponse(PanoType panoType, bool isOperationSuccessful)
    {
        this.PanoType = panoType;
        this.IsOperationSuccessful = isOperationSuccessful;
    }
}
