using UnityEngine;
using JaltaTec;

// Class derived from Process.  Used to begin async loading of a Pano's data.

public abstract class LoadPanoIntoMemoryProcess : Process<LoadPanoIntoMemoryRequest>
{
}
