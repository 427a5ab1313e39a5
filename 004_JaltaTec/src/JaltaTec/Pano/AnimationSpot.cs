/*
 * Turns downloaded animation-spot records into runtime objects that locate frame images on disk.
 * AnimationSpot copies the position, autoplay and speed fields from its record, then builds one
 * AnimationFrame per frame record. Each AnimationFrame resolves a left-eye and a right-eye picture
 * inside a folder named after the spot's Id.
 */
using System.Collections.Generic;
using System.Linq;

namespace JaltaTec.Pano
{
    [System.Serializable]
    public class AnimationSpotDTO : RemoteObject
    {
        public float Latitude;
        public float Longitude;
        public bool Autoplay;
        public int AnimationSpeed;
        public List<AnimationFrameDTO> Frames = new List<AnimationFrameDTO>();
    }

    public class AnimationSpot
    {
        public float Latitude;
        public float Longitude;
        public List<AnimationFrame> Frames;
        public bool Autoplay;
        public int AnimationSpeed;
        public LoadingState LoadingState;

        public AnimationSpot(AnimationSpotDTO animationSpotDto, string contentDir)
        {
            // Frames live in a folder per spot. For contentDir "content/" and Id 42, framesDir is
            // "content/42/". contentDir needs its own trailing separator, because none is added
            // before the Id.
            string framesDir = contentDir + animationSpotDto.Id + "/";

            // A null Frames list in the record gives an empty list here, never null.
            Frames = (animationSpotDto.Frames ?? new List<AnimationFrameDTO>()).Select(q => new AnimationFrame(q, framesDir)).ToList();
            Autoplay = animationSpotDto.Autoplay;
            AnimationSpeed = animationSpotDto.AnimationSpeed;
            Latitude = animationSpotDto.Latitude;
            Longitude = animationSpotDto.Longitude;
        }
    }

    public class AnimationFrameDTO
    {
        public ContentInfo LeftEyeTexture;
        public ContentInfo RightEyeTexture;

    }

    public class AnimationFrame
    {
        public Picture LeftEyeTexture;
        public Picture RightEyeTexture;

        public AnimationFrame(AnimationFrameDTO frameDTO, string contentDir)
        {
            // Each eye's path is the frame folder plus that texture's content Id, opened as a
            // local file with the record's MIME type.
            LeftEyeTexture = new Picture(contentDir + frameDTO.LeftEyeTexture.Id, FileSource.Local, frameDTO.LeftEyeTexture.Mime);
            RightEyeTexture = new Picture(contentDir + frameDTO.RightEyeTexture.Id, FileSource.Local, frameDTO.RightEyeTexture.Mime);
        }
    }
}
