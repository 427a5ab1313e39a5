/*
 * Holds a list of RemoteGallery entries, with no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine.Assertions;

public class RemoteGalleryList
{
    public List<RemoteGallery> Galleries;
}
