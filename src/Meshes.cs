/*
 * Static registry of mesh instances, keyed by name. Instances are registered with a path, a scale
 * and optional simplification levels; Init then loads each one. Skeleton files go through a frame
 * hierarchy from which bone matrices are collected. Other files are cleaned, scaled, given
 * simplified copies and measured for a bounding box. Lookups return null, or Vector3.Empty, for
 * unknown names.
 */
using System.Collections;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace EvreRa {
    public class Meshes {

        public class Simple {
            /// <summary>
            /// dist is the viewing distance from which this level is chosen; amount is the fraction
            /// of vertices to keep.
            /// </summary>
            public float           dist;
            public float           amount;
            public Mesh            mesh = null;
        }

        public class Skeleton
        {
            public class Bone
            {
                public string name;
                public Matrix matrix;
            }

            /// <summary>
            /// Depth-first walk: it records the frame's own local transform if the frame has a mesh
            /// container, then visits siblings, then children. Parent transforms are not combined
            /// in, and the recursion depth grows with the hierarchy's size.
            /// </summary>
            public void setupBoneMatrices(FrameDerived frame)
            {
                if (frame.MeshContainer != null)
                {
                    addBoneMatrix(frame.Name, frame.TransformationMatrix);
                }

                if (frame.FrameSibling != null)
                {
                    setupBoneMatrices((FrameDerived)frame.FrameSibling);
                }

                if (frame.FrameFirstChild != null)
                {
                    setupBoneMatrices((FrameDerived)frame.FrameFirstChild);
                }
            }

            public void addBoneMatrix(string name, Matrix mtx)
            {
                Bone bone = new Bone();
                bone.name = name;
                bone.matrix = mtx;
                bones.Add(bone);
            }

            public ArrayList bones = new ArrayList(16);
        }

        public class FrameDerived : Frame
        {
        }

        public class MeshContainerDerived : MeshContainer
        {
        }

        public class AllocateHierarchyDerived : AllocateHierarchy
        {
            public override Frame CreateFrame(string name)
            {
                FrameDerived f = new FrameDerived();

                f.Name = name;
                f.TransformationMatrix = Matrix.Identity;

                return f;
            }

            public override MeshContainer CreateMeshContainer(
                string name, 
                MeshData meshData, 
                ExtendedMaterial[] materials, 
                EffectInstance effectInstances, 
                GraphicsStream adjacency, 
                SkinInformation skinInfo)
            {
                // Only the name and mesh data are kept; materials, effects, adjacency and skin
                // information are dropped.
                MeshContainerDerived m = new MeshContainerDerived();
                m.Name = name;
                m.MeshData = meshData;

                return m;
            }
        }

        public class Instance {
            public Mesh             mesh;
            public Skeleton         skeleton;
            public Bounds           bounds;
            public ArrayList        simples = new ArrayList(4);
            public string           name;
            public string           path;
            public Vector3          scale;
            public bool               isSkeleton;
        }

        /// <summary>
        /// Keyed by instance name, with an initial capacity of 80.
        /// </summary>
        static Hashtable        meshes = new Hashtable(80);

        public Meshes() {
        }

        public static void AddInstance(Instance instance) {
            // Hashtable.Add throws ArgumentException if the name is already registered.
            meshes.Add(instance.name, instance);
        }

        /// <summary>
        /// Fills a fresh Instance through the full Create overload, then registers it under its
        /// name.
        /// </summary>
        static void Create(Mesh copy, Device device, string name, GraphicsStream g) {
            Instance i = new Instance();
            Create(i, copy, device, name, g);
            Meshes.AddInstance(i);
        }

        private static void ScalePositionNormalTextured(VertexBuffer vertBuffer, int numVertices, Vector3 scale)
        {
            // Lock returns a typed array of numVertices elements; the positions are scaled in
            // place, and normals and texture coordinates are left untouched.
            CustomVertex.PositionNormalTextured[] vertData = (CustomVertex.PositionNormalTextured[])vertBuffer.Lock(0, typeof(CustomVertex.PositionNormalTextured), 0, new int[] { numVertices });

            for (int j = 0; j < numVertices; ++j)
            {
                vertData[j].X *= scale.X;
                vertData[j].Y *= scale.Y;
                vertData[j].Z *= scale.Z;
            }
        }

        private static void ScalePositionNormal(VertexBuffer vertBuffer, int numVertices, Vector3 scale)
        {
            CustomVertex.PositionNormal[] vertData = (CustomVertex.PositionNormal[])vertBuffer.Lock(0, typeof(CustomVertex.PositionNormal), 0, new int[] { numVertices });

            for (int j = 0; j < numVertices; ++j)
            {
                vertData[j].X *= scale.X;
                vertData[j].Y *= scale.Y;
                vertData[j].Z *= scale.Z;
            }
        }

        private static void AdjustVertices(Mesh mesh, bool swap, Vector3 scale)
        {
            int numVertices = mesh.NumberVertices;
            VertexBuffer vertexBuffer = mesh.VertexBuffer;
            VertexFormats vertexFormat = vertexBuffer.Description.VertexFormat;
            // positionNormal is nonzero if either the position bit or the normal bit is set. The
            // texture flags then choose which vertex layout the buffer is read as.
            int positionNormal = ((int)vertexFormat & ((int)VertexFormats.Normal | (int)VertexFormats.Position));
            int texture0 = (int)vertexFormat & (int)VertexFormats.Texture0;
            int texture1 = (int)vertexFormat & (int)VertexFormats.Texture1;

            // Buffers with a texture-coordinate flag are read as PositionNormalTextured; all
            // others are read as PositionNormal.
            if (positionNormal != 0 && (texture0 != 0 || texture1 != 0))
            {
                ScalePositionNormalTextured(vertexBuffer, numVertices, scale);
            }
            else
            {
                ScalePositionNormal(vertexBuffer, numVertices, scale);
            }

            // Unlock commits the scaled vertices. Dispose releases this VertexBuffer reference
            // taken from the mesh.
            vertexBuffer.Unlock();
            vertexBuffer.Dispose();
        }

        /// <summary>
        /// Order: the clean replaces the mesh, then vertices are scaled, then simplified copies are
        /// made from the scaled mesh, then the bounding box is taken of the scaled vertices.
        /// </summary>
        static void Create(Instance instance, Mesh mesh, Device device, string name, GraphicsStream g) {
            if (g != null)
            {
                // g is passed as both input and output adjacency. Clean returns a new mesh, so the
                // original is disposed.
                Mesh clean = Mesh.Clean(mesh,g,g);
                mesh.Dispose();
                mesh = clean;
            }

            AdjustVertices(mesh, false, instance.scale);

            if (g != null && instance.simples.Count > 0)
            {
                int howmuch;
                foreach (Simple s in instance.simples) {
                    // For example, 1000 vertices at amount 0.25 asks Simplify for 250 vertices.
                    howmuch = (int)(mesh.NumberVertices * s.amount);
                    s.mesh = Mesh.Simplify(mesh, g, (GraphicsStream)null, howmuch, MeshFlags.SimplifyVertex);
                }
            }

            VertexBuffer vB = mesh.VertexBuffer;
            {
                // Offsets of 0 and 0 lock the whole buffer as a raw stream for ComputeBoundingBox.
                GraphicsStream vData = vB.Lock(0, 0, LockFlags.NoSystemLock);
                {
                    Vector3 mn, mx;
                    Geometry.ComputeBoundingBox(vData, mesh.NumberVertices, mesh.VertexFormat,
                        out mn, out mx);

                    instance.mesh = mesh;
                    instance.name = name;
                    instance.bounds = new Bounds(mn, mx);

                    vB.Unlock();
                    vB.Dispose();
                }
            }
        }

        public static void loadSkeleton(Instance instance, string path, Device device)
        {
            AllocateHierarchyDerived allocateHierarchy = new AllocateHierarchyDerived();
            // The custom allocator keeps frame names and matrices, and setupBoneMatrices reads the
            // resulting hierarchy.
            AnimationRootFrame arf =
                Mesh.LoadHierarchyFromFile(path, MeshFlags.Managed,
                device, allocateHierarchy, null);
            instance.skeleton = new Skeleton();
            instance.skeleton.setupBoneMatrices((FrameDerived)arf.FrameHierarchy);            
        }

        public static void Init(Device device) {
            // Visits every registered instance; Hashtable order is unspecified.
            foreach (Instance instance in meshes.Values) {
                string path = instance.path;
                if (instance.isSkeleton) {
                    loadSkeleton(instance, path, device);
                } else {
                    GraphicsStream      g;
                    // g receives the adjacency used by Clean and Simplify in Create.
                    Mesh                mesh = Mesh.FromFile(path, MeshFlags.Managed, device, out g);
                    Create(instance, mesh, device, instance.name, g);
                }
            }
        }

        static Instance getInstance(string Name) {
            return (Instance)meshes[Name];
        }

        public static Mesh GetMesh(string name) {
            Instance i = getInstance(name);
            if (i != null)
                return i.mesh;
            return null;
        }

        /// <summary>
        /// Levels are scanned from last to first, returning the first whose dist is at or below
        /// distance. For example, with dists 10 and 20: distance 25 picks the second, 15 the first,
        /// and 5 the full mesh.
        /// </summary>
        public static Mesh GetMesh(string name, float distance) {
            Instance i = getInstance(name);
            if (i != null) {
                if (i.simples.Count > 0) {
                    for (int c = i.simples.Count - 1; c >= 0; c--) {
                        Simple s = (Simple)i.simples[c];
                        if (distance >= s.dist)
                            return s.mesh;
                    }
                }
                return i.mesh;
            }
            return null;
        }

        public static Bounds GetBounds(string name) {
            Instance i = getInstance(name);
            if (i != null)
                return i.bounds;
            return null;
        }

        /// <summary>
        /// The bone's translation row (M41–M43) is scaled by the instance scale. Vector3.Empty is
        /// returned if the name or bone is not found.
        /// </summary>
        public static Vector3 getBonePosition(string skeletonName, string boneName)
        {
            Instance skelInst = getInstance(skeletonName);
            if (skelInst != null)
            {
                foreach (Skeleton.Bone b in skelInst.skeleton.bones)
                {
                    if (boneName == b.name)
                    {
                        Vector3 v = new Vector3(b.matrix.M41, b.matrix.M42, b.matrix.M43);
                        v.X *= skelInst.scale.X;
                        v.Y *= skelInst.scale.Y;
                        v.Z *= skelInst.scale.Z;
                        return v;
                    }
                }
            }

            return Vector3.Empty;
        }
    }
}
