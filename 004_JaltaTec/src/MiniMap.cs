/*
 * Floorplan content holding a picture, warps, info spots and image spots. The constructor casts
 * the remote warps and info spots, using empty lists when either is missing. ImageSpots is left
 * unset. LoadToMemory runs a LoadPictureDataProcess for the picture, and UnloadFromMemory hands
 * the picture to TextureUnloader.
 */
using System.Collections.Generic;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;

public class MiniMap : Content
{
	public Picture Image
	{
		get;
		set;
	}

	public List<Warp> Warps
	{
		get;
		set;
	}

	public List<InfoSpot> InfoSpots;

	public List<ImageSpot> ImageSpots;

	public void LoadToMemory()
	{
		LoadPictureDataRequest loadRequest = new LoadPictureDataRequest(Image);
		RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(loadRequest);
	}
	
	public void UnloadFromMemory()
	{
		MonoSingleton<TextureUnloader>.Instance.UnloadPicture(Image);
	}

	public MiniMap(RemoteMiniMap remoteMiniMap, string outputDir)
	{
		Id = remoteMiniMap.Id;
		IsPredefined = false;
		Timestamp = remoteMiniMap.Content.Timestamp;
		Warps = ((remoteMiniMap.Warps != null) ? remoteMiniMap.Warps.ConvertAll((RemoteWarp warp) => (Warp)warp) : new List<Warp>());
		InfoSpots = ((remoteMiniMap.InfoSpots != null) ? remoteMiniMap.InfoSpots.ConvertAll((RemoteInfoSpot i) => (InfoSpot)i) : new List<InfoSpot>());
		// The path is plain concatenation, so outputDir needs its trailing separator.
		Image = new Picture(outputDir + remoteMiniMap.Content.Id, FileSource.Local, "image/jpeg", 1, 1);
	}

	public override void Dismiss()
	{
		
	}
}
