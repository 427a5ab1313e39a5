/*
 * Declares ProjectDownloader with no members, state or behavior.
 */
using JaltaTec.Pano;
using JaltaTec.Utilities;
using Newtonsoft.Json;

public class ProjectDownloader
{
}
