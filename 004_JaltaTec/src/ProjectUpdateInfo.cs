/*
 * Extends the update record with the project's new remote custom settings.
 */
using JsonFx.Json;
using Newtonsoft.Json;
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.Utilities;
using UnityEngine;
using UnityEngine.Networking;

public class ProjectUpdateInfo : ContentUpdateInfo
{
    public RemoteCustomSettings NewProjectCustomSettings;
}
