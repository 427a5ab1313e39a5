using System.Linq;
using EngineHost;
using JaltaTec;
using JaltaTec.Pano;
using Networking;
using UnityEngine;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Content the viewer keeps: galleries updated in place, and the loading state others wait for.</summary>
    public class ContentTests : EngineTest
    {
        private static RemoteGallery Gallery(string imageTimestamp, params string[] spotIds) => new RemoteGallery
        {
            Id = "gal-harbour",
            Panos =
            {
                new RemotePanoramic
                {
                    Id = "pano-quay",
                    Content = new ContentInfo { Id = "quay.jpg", Mime = "image/jpeg", Timestamp = imageTimestamp },
                    MediaSpots = spotIds.Select(id => new RemoteMediaSpot { Id = id }).ToList(),
                },
            },
        };

        [Fact]
        public void A_gallery_in_view_takes_an_updated_pano_file_and_loses_a_deleted_spot()
        {
            // The content loader applies each downloaded file to the gallery still in view (ElementUpdate); a spot the
            // portal deleted goes with Delete.
            var inView = Gallery("100", "spot-sign", "spot-boat");
            var fresh = Gallery("200", "spot-sign");
            var panoFile = new PanoElementPath(null, ContentType.PanoImage, "pano-quay", "quay.jpg");

            inView.UpdateSingleElement(panoFile, fresh.GetRemoteElement(panoFile), GalleryUpdateType.ElementUpdate);
            inView.UpdateSingleElement(new PanoElementPath("pano-quay", ContentType.HotspotImage, "spot-boat", "boat.jpg"),
                new RemoteMediaSpot { Id = "spot-boat" }, GalleryUpdateType.Delete);

            var pano = Assert.Single(inView.Panos);
            Assert.Equal("200", pano.Content.Timestamp);
            Assert.Equal(new[] { "spot-sign" }, pano.MediaSpots.Select(s => s.Id));
        }

        [Fact]
        public void Shared_sessions_wait_for_the_content_load_to_finish()
        {
            // The galleries-downloaded requirement of shared sessions is met only while no content is loading.
            var requirements = new GameObject("NetActionRequirements").AddComponent<NetActionRequirements>();
            Engine.RunFrames(1);
            Assert.True(requirements.CurrentlyMetRequirements.HasFlag(NetActionRequirementType.GalleriesDownloaded));

            ContentLoader.Load();
            try
            {
                Assert.True(ContentLoader.IsLoadingContent);
                Assert.False(requirements.CurrentlyMetRequirements.HasFlag(NetActionRequirementType.GalleriesDownloaded));
                Assert.True(Engine.RunUntil(() => !ContentLoader.IsLoadingContent, 5f));
                Assert.True(requirements.CurrentlyMetRequirements.HasFlag(NetActionRequirementType.GalleriesDownloaded));
            }
            finally
            {
                // The load started the portal sync loops; they stop here so no later test finds them running.
                var abort = RemoteContentLoaderV2.AbortSyncAwaitable();
                Assert.True(Engine.RunUntil(() => abort.IsCompleted, 5f));
            }
        }
    }
}
