// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D). The device is a renderer and is not
// rebuilt: it keeps the state that it is given and draws nothing.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    [Flags] public enum Usage { None = 0, WriteOnly = 1, Dynamic = 2 }
    public enum Pool { Default, Managed }
    public enum LockFlags { None }
    public enum PrimitiveType { LineList, TriangleList, TriangleStrip }
    public enum Format { A8B8G8R8 }
    public enum Filter { None }
    public enum TextureOperation { Modulate }
    public enum TextureArgument { Diffuse, TextureColor }
    [Flags] public enum VertexFormats { None = 0, Position = 1, Transformed = 2, Diffuse = 4, Texture1 = 8 }
    public enum DeviceType { Hardware }
    public enum CreateFlags { SoftwareVertexProcessing }
    public enum SwapEffect { Discard }
    [Flags] public enum ClearFlags { Target = 1 }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity, View = Matrix.Identity, Projection = Matrix.Identity;
    }

    public class TextureStateManager
    {
        public TextureOperation ColorOperation, AlphaOperation;
        public TextureArgument ColorArgument1, ColorArgument2, AlphaArgument1, AlphaArgument2;
    }

    public struct Material
    {
        public Color Ambient, Diffuse, Specular;
    }

    public class Device
    {
        public Transforms Transform = new Transforms();
        public VertexFormats VertexFormat;
        public Material Material;
        public TextureStateManager[] TextureState = Array.ConvertAll(new int[8], i => new TextureStateManager());

        /// <summary>
        /// All arguments are ignored and no adapter is opened, so this never fails, unlike Managed
        /// DirectX, which throws when the device cannot be created.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
            params PresentParameters[] presentationParameters) { }

        public void SetStreamSource(int stream, VertexBuffer source, int offset) { }
        public void SetTexture(int stage, Texture texture) { }
        public void DrawPrimitives(PrimitiveType type, int startVertex, int count) { }
        public void Clear(ClearFlags flags, Color color, float z, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }
    }

    public class VertexBuffer : IDisposable
    {
        /// <summary>A copy of the vertices that SetData was last given.</summary>
        public Array Data;
        public bool Disposed;

        public VertexBuffer(Type vertexType, int numVerts, Device device, Usage usage, VertexFormats format, Pool pool) { }

        public void SetData(object data, int lockAtOffset, LockFlags flags) { Data = (Array)((Array)data).Clone(); }

        public void Dispose() { Disposed = true; }
    }

    public class Texture : IDisposable
    {
        public void Dispose() { }
    }

    public static class TextureLoader
    {
        /// <summary>
        /// Returns an empty texture without opening srcFile, unlike Managed DirectX, which loads
        /// the image and throws when it cannot.
        /// </summary>
        public static Texture FromFile(Device device, string srcFile) { return new Texture(); }

        public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels, Usage usage,
            Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey) { return new Texture(); }
    }

    public class Mesh
    {
        /// <summary>
        /// Returns a mesh with no geometry and ignores the sizes, where Managed DirectX builds a
        /// sphere.
        /// </summary>
        public static Mesh Sphere(Device device, float radius, int slices, int stacks) { return new Mesh(); }

        public void DrawSubset(int attributeId) { }
    }

    public class CustomVertex
    {
        public struct TransformedColored
        {
            public Vector4 Position;
            public int Color;
            public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse;
        }

        public struct TransformedTextured
        {
            public Vector4 Position;
            public float Tu, Tv;
            public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Texture1;

            public TransformedTextured(float x, float y, float z, float rhw, float u, float v)
            {
                Position = new Vector4(x, y, z, rhw);
                Tu = u;
                Tv = v;
            }
        }

        public struct PositionColored
        {
            public Vector3 Position;
            public int Color;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
        }

        public struct PositionColoredTextured
        {
            public Vector3 Position;
            public int Color;
            public float Tu, Tv;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;

            public PositionColoredTextured(float x, float y, float z, int color, float u, float v)
            {
                Position = new Vector3(x, y, z);
                Color = color;
                Tu = u;
                Tv = v;
            }
        }
    }
}
