/*
 * A ContentLibrary for Project, adding no members of its own.
 */
using JaltaTec.Pano;

public class ProjectLibrary : ContentLibrary<Project>
{
}
