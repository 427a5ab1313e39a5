// Stand-in for Unity's UnityEngine.Renderer, MeshRenderer and SpriteRenderer (renderer: plain; materials kept,
// `material`/`materials` give per-renderer instances as Unity does).
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        [NonSerialized] bool[] instanced = new bool[0]; // a copy made by Instantiate makes its own instances again

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { sharedMaterials = value == null ? new Material[0] : new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set
            {
                shared = (Material[])(value ?? new Material[0]).Clone();
                instanced = new bool[shared.Length];
            }
        }

        public Material material
        {
            get
            {
                if (shared.Length == 0)
                {
                    return null;
                }
                Instance(0);
                return shared[0];
            }
            set { sharedMaterial = value; Owned(); }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++)
                {
                    Instance(i);
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; Owned(); }
        }

        // Materials given through `material`/`materials` are this renderer's own and are not copied again.
        void Owned()
        {
            Array.Fill(instanced, true);
        }

        void Instance(int i)
        {
            if (instanced.Length != shared.Length)
            {
                instanced = new bool[shared.Length];
            }
            if (!instanced[i] && shared[i] != null)
            {
                shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
            }
            instanced[i] = true;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public bool flipX { get; set; }
    }
}
