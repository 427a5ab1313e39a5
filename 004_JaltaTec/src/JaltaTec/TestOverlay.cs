/*
 * Places an image overlay on a cylinder around the origin and plays on it either a loop of texture
 * frames or frames from AnimationVideoSpotPlayer. Init must run first, because it adds the
 * MeshRenderer, the MeshFilter and a copy of the material that the other methods use. The
 * overlay's angular size comes from its pixel size relative to the selected panorama texture, and
 * RefreshMesh turns that size into a vertex grid with roughly one vertex per degree. For video,
 * SetupVideoSpot shows one half of a stacked frame and delays activation until the player has
 * produced a few more frames.
 */
using System.Collections.Generic;
using JaltaTec.Pano;
using UnityEngine;

namespace JaltaTec
{
    public class TestOverlay : MonoBehaviour
    {
        public Texture2D[] _animation;
        [Space(10f)]
        [SerializeField]
        private Vector2 _center;
        public int OverlayPixelWidth;
        public int OverlayPixelHeight;
        [Space(10f)]
        public float horizontalMin;
        public float horizontalMax;
        public float verticalMax;
        public float verticalMin;
        [Space(10f)]
        public float gridVerticalOffset;
        public float gridVerticalBase;
        public float gridHorizontalOffset;
        [Space(10f)]
        public bool DrawOverlayGizmos;
        public bool DrawGridGizmos;
        public Material Material { get; private set; }
        public float Radius = 400;
        private Vector3[] _vertices;
        private int[] _indices;
        public int gridWidth = 4;
        private Vector2[] _uv;
        public bool FrameAnimation;
        private Mesh _overlayMesh;
        private MeshRenderer _mr;
        private MeshFilter _mf;
        private Mesh referenceGrid;
        public bool AnimationLoaded
        {
            get;
            private set;
        }

        protected readonly int _shaderPrimaryTexturePropId = Shader.PropertyToID("_MainTex");
        private bool _animating;
        private bool _initialized;
        private float _lastFrameSwitchTime;
        private int _frameIndex;
        private bool _vidSpotPlaying;
        private bool _succInit;
        private bool _retryOnUpdate;
        private bool _leftEye;

        public void Init(Material material)
        {
            if (_initialized) return;
            _initialized = true;
            _mr = gameObject.AddComponent<MeshRenderer>();
            Material = new Material(material);
            _mr.sharedMaterial = Material;
            _mf = gameObject.AddComponent<MeshFilter>();
        }

        public void SetupAnimation(Texture2D[] animationFrames, float latitude, float longitude)
        {
            // In RefreshMesh, x becomes the horizontal centre and y the vertical centre.
            _center = new Vector2(latitude, -longitude);
            _animation = animationFrames;
            // The first frame's size stands for all frames, so the array must not be empty.
            OverlayPixelWidth = _animation[0].width;
            OverlayPixelHeight = _animation[0].height;

            RefreshMesh();
            // Computed after RefreshMesh so the midpoint uses the new vertical bounds; with no
            // panorama selected, RefreshMesh returns early and the old bounds are used.
            gridVerticalBase = (verticalMax + verticalMin) / 2;
            CreateReferenceMesh();
            AnimationLoaded = true;
        }

        public void StartAnimation()
        {
            _animating = true;
            // Called directly so a due frame is assigned before the object is shown; on a first
            // run _frameIndex is 0, so frame 0 appears once 1/30 s has passed since the last
            // switch.
            Update();

            gameObject.SetActive(true);
        }

        public void StopAnimation()
        {
            gameObject.SetActive(false);

            _animating = false;
            // Clearing this makes any still-scheduled Internal_SetActive call do nothing, so a
            // stopped overlay is not reactivated.
            _activationPending = false;
            
        }

        public void UnloadAnimation()
        {
            StopAnimation();

            _animation = null;
            AnimationLoaded = false;
        }

        private void CreateReferenceMesh()
        {
            // There are 2 * gridWidth + 1 rings of 360 vertices, one per degree, so gridWidth 4
            // gives 9 rings and 3240 vertices, built at 500 rather than Radius.
            var vertices = new Vector3[(2 * (gridWidth) + 1) * 360];
            for (float v = 0; v <= gridWidth * 2; v++)
            {
                for (float u = 0; u < 360; u++)
                {
                    // Rings run from gridWidth below gridVerticalBase to gridWidth above it,
                    // shifted by the two grid offsets.
                    vertices[(int)(v * 360 + u)] = new Vector3(u + gridHorizontalOffset, gridVerticalBase + v - gridWidth + gridVerticalOffset, 500f).CylindricalToCartesian();
                }
            }

            var triangles = new List<int>(gridWidth * 2 * 360 * 2 * 3); // grid width * 2 (v width) * 360 (u width) * 2 (1 quad as 2 triangles) * 3 (2 triangles as 3-indices)
            for (int v = 0; v <= gridWidth * 2 - 1; v++)
            {
                // rows
                for (int u = 0; u < 360; u++)
                {
                    // columns
                    triangles.Add(v * 360 + u);
                    // The % 360 wraps the last column onto the first, which closes the ring with
                    // no seam.
                    triangles.Add(v * 360 + ((u + 1) % 360));
                    triangles.Add((v + 1) * 360 + u);
                    triangles.Add(v * 360 + ((u + 1) % 360));
                    triangles.Add((v + 1) * 360 + ((u + 1) % 360));
                    triangles.Add((v + 1) * 360 + u);
                }
            }

            referenceGrid = new Mesh();
            referenceGrid.vertices = vertices;
            referenceGrid.triangles = triangles.ToArray();
            referenceGrid.RecalculateNormals();
        }
        
        private void RefreshMesh(bool upsideDown = false)
        {
            // Sizing needs the selected panorama's image; when no Pano is selected, the mesh and
            // the bounds are left unchanged.
            var p = ContentManager.Instance.SelectedPanoramic as Pano.Pano;
            if (p == null) return;
            var imgWidth = p.Image.Texture.width;
            var imgHeight = p.Image.Texture.height;

            // With a 4096x2048 panorama and a 512x256 overlay, both angles are 45: 512/4096*360
            // and 256/1024*180. The full image width maps to 360 degrees and half its height maps
            // to 180.
            float horizontalAngle = OverlayPixelWidth / (float)imgWidth * 360f;
            float verticalAngle   = OverlayPixelHeight / (imgHeight / 2f) * 180f;

            horizontalMin = _center.x - horizontalAngle / 2;
            horizontalMax = _center.x + horizontalAngle / 2;
            verticalMin = _center.y - verticalAngle / 2;
            verticalMax = _center.y + verticalAngle / 2;
            
            // One column per started degree plus one, so 45 degrees gives 46 columns and 45.2
            // gives 47; a 45x45 overlay has 2116 vertices.
            var uRef = Mathf.CeilToInt(horizontalAngle) + 1;
            var vRef = Mathf.CeilToInt(verticalAngle) + 1;
            _vertices = new Vector3[vRef * uRef];
            _uv = new Vector2[_vertices.Length];
            int mirror = upsideDown ? -1 : 1;
            
            // Steps divide by the count minus one so that the last column and row land on UV 1 and
            // on the maximum angle.
            float uInit = 1f / (uRef - 1);
            float vInit = 1f / (vRef - 1);
            float uDegreeStep = horizontalAngle / (uRef - 1);
            // upsideDown negates only the interior row steps; the first and last rows stay pinned
            // to verticalMax and verticalMin.
            float vDegreeStep = verticalAngle / (vRef - 1) * mirror;
            for (int v = 0; v < vRef; v++)
            {
                int currV = v * uRef;
                // The top row maps to verticalMax and UV v 1, and the bottom row to verticalMin
                // and v 0; edge rows use the bounds directly instead of a computed step.
                float vt = v == 0 ? verticalMax : v == vRef - 1 ? verticalMin : verticalMax - v * vDegreeStep;
                float vUv = v == 0 ? 1 : v == vRef - 1 ? 0 : 1 - vInit * v;
                _vertices[currV] = new Vector3(horizontalMin, vt, Radius).CylindricalToCartesian();
                _uv[currV] = new Vector2(0, vUv);
                for (int u = 1; u < uRef - 1; u++)
                {
                    _vertices[currV + u] = new Vector3(horizontalMin + u * uDegreeStep, vt, Radius).CylindricalToCartesian();
                    _uv[currV + u] = new Vector2(uInit * u, vUv);
                }
                _vertices[currV + uRef - 1] = new Vector3(horizontalMax, vt, Radius).CylindricalToCartesian();
                _uv[currV + uRef - 1] = new Vector2(1, vUv);
            }

            var indicesCount = (vRef - 1) * (uRef - 1) * 2; // faces are quads and we need 2 triangles for each, so 2 triangles for each uRef * vRef being the amount of all vertices
            // A 46x46 vertex grid has 45*45 quads, which makes 4050 triangles and 12150 indices.
            _indices = new int[indicesCount * 3]; // 3 vertices per triangle (2 triangles per quad/face)
            for (int v = 0; v < vRef - 1; v++)
            {
                for (int u = 0; u < uRef - 1; u++)
                {
                    // i counts quads, and each row has one fewer quad than vertices, so adding v
                    // turns i back into a vertex index.
                    var i = v * (uRef - 1) + u;
                    _indices[i * 6] = i + v; // v * uRef + u 
                    _indices[i * 6 + 1] = i + v + 1; // v * uRef + u + 1
                    _indices[i * 6 + 2] = i + v + uRef; // (v + 1) * uRef + u
                    _indices[i * 6 + 3] = i + v + 1; // v * uRef + u + 1
                    _indices[i * 6 + 4] = i + v + uRef + 1; // (v + 1) * uRef + u + 1
                    _indices[i * 6 + 5] = i + v + uRef; // (v + 1) * uRef + u
                }
            }

            _overlayMesh = new Mesh();
            _overlayMesh.vertices = _vertices;
            _overlayMesh.triangles = _indices;
            _overlayMesh.RecalculateNormals();
            _overlayMesh.uv = _uv;
            
            // Replaces the mesh on the MeshFilter added by Init, so Init must already have run.
            _mf.sharedMesh = _overlayMesh;
        }

        private void Update()
        {
            var time = Time.time;
            
            // Switches at most once per 1/30 s, and the modulo loops the sequence: with 10 frames,
            // the eleventh switch shows frame 0 again.
            if (_animating && time - _lastFrameSwitchTime >= (1f / 30f))
            {
                _mr.sharedMaterial.mainTexture = _animation[_frameIndex++ % _animation.Length];
                _lastFrameSwitchTime = time;
            }
            else
            {
                // Reached when not animating, or when the next frame is not yet due.
                if (_retryOnUpdate)
                {
                    // Retries video setup on every frame until a prepared frame exists; _center.y
                    // holds the negated longitude, so negating it again restores the value
                    // originally passed in.
                    SetupVideoSpot(_center.x, -_center.y, _leftEye);
                }
                else if (!FrameAnimation)
                {
                    // In video mode the material follows the player's current prepared frame on
                    // every update.
                    _mr.sharedMaterial.mainTexture = AnimationVideoSpotPlayer.Instance.PreparedFrame;
                }
            }
        }

        public void SetupVideoSpot(float latitude, float longitude, bool leftEye)
        {
            // A scale of -0.5 shows half the frame height, flipped. The left eye's offset of 0.5
            // maps v from 0.5 down to 0, and the right eye's offset of 1 maps v from 1 down to
            // 0.5.
            _mr.sharedMaterial.SetTextureScale(_shaderPrimaryTexturePropId, new Vector2(1f, -0.5f));
            _mr.sharedMaterial.SetTextureOffset(_shaderPrimaryTexturePropId, leftEye
                ? new Vector2(0f, 0.5f)
                : new Vector2(0f, 1f));
            _vidSpotPlaying = true;
            _center = new Vector2(latitude, -longitude);
            _leftEye = leftEye;
            // Baseline for Internal_SetActive, which waits for the producer's frame count to move
            // past it.
            _vidFrameCount = AnimationVideoSpotPlayer.Instance.ActivePlayer.TextureProducer.GetTextureFrameCount();

            var img = AnimationVideoSpotPlayer.Instance.PreparedFrame;
            // No frame yet, so Update calls this method again on later frames until one is ready.
            if (img == null)
            {
                _retryOnUpdate = true;
                return;
            }

            _retryOnUpdate = false;
            _succInit = true;
            OverlayPixelWidth = img.width;
            // Half the height, matching the half of the frame selected by the texture scale.
            OverlayPixelHeight = img.height / 2;
            
            RefreshMesh();
            gridVerticalBase = (verticalMax + verticalMin) / 2;
            CreateReferenceMesh();

            _mr.sharedMaterial.mainTexture = img;
            // Activation waits 0.5 s and is then retried every 0.2 s by Internal_SetActive; the
            // flag lets StopAnimation cancel it.
            Invoke(nameof(Internal_SetActive), .5f);
            _activationPending = true;
        }

        private int _vidFrameCount;
        private bool _activationPending;
        private void Internal_SetActive()
        {
            if (_activationPending)
            {
                var newFrameCount = AnimationVideoSpotPlayer.Instance.ActivePlayer.TextureProducer.GetTextureFrameCount();
                // Needs more than 5 new frames: with a baseline of 100, a count of 106 shows the
                // overlay, while 105 waits another 0.2 s.
                if (newFrameCount - 5 > _vidFrameCount) // buffer a bit before showing
                {
                    gameObject.SetActive(true);
                    Update();
                    _vidFrameCount = newFrameCount;
                    _activationPending = false;
                }
                else
                {
                    Invoke(nameof(Internal_SetActive), .2f);
                }
            }
        }

        #region Gizmos
        private void OnDrawGizmos()
        {
            // The meshes only exist after setup at run time, so drawing in edit mode is skipped.
            if (!Application.isPlaying)
                return;

            if (DrawOverlayGizmos && _overlayMesh != null)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireMesh(_overlayMesh);
            }

            if (DrawGridGizmos && referenceGrid != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawWireMesh(referenceGrid);
            }
        }
        #endregion
    }
}
