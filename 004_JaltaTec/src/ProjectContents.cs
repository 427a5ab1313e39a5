/*
 * Adds pano and gallery lists to Project, with equality based on Id and those lists, and a JSON
 * string form.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using System.Collections.Generic;
using JaltaTec.Pano;

public partial class Project
{
	[JsonIgnore] public List<PanoramicContent> GalleryPanoramics = new List<PanoramicContent>();

	[CanBeNull]
	public List<Pano> Panos { get; set; }

	public List<Gallery> Galleries { get; set; }

	public override bool Equals(object obj)
	{
		if (ReferenceEquals(null, obj)) return false;
		if (ReferenceEquals(this, obj)) return true;
		if (obj.GetType() != this.GetType()) return false;
		return Equals((Project)obj);
	}

	protected bool Equals(Project other)
	{
		// List<T> does not override Equals, so the lists match only when they are the same
		// instance or both null.
		return Id == other.Id && Equals(Panos, other.Panos) && Equals(Galleries, other.Galleries);
	}

	public override int GetHashCode()
	{
	    // The hash leaves out Id, but equal projects still hash alike because they share the same
	    // list instances.
	    unchecked
	    {
		    var hashCode = (Panos != null ? Panos.GetHashCode() : 0);
		    hashCode = (hashCode * 397) ^ (Galleries != null ? Galleries.GetHashCode() : 0);
		    return hashCode;
	    }
	}

	public override string ToString()
	{
		return JsonConvert.SerializeObject(this);
	}
}
