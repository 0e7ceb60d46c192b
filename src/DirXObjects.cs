using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DirXObjects
{
    /// <summary>
    /// A model of joints read from a .vel file, one record a line: "joint parent x y z" (offset from
    /// the parent joint, -1 for none; joints are numbered in file order), "tri joint x1 y1 z1 x2 y2 z2
    /// x3 y3 z3" (a triangle in that joint's space) and "spin joint x y z" (radians a second that Tick
    /// turns the joint by). Coordinates are multiplied by the scale.
    /// </summary>
    public class DirXModel
    {
        class Joint
        {
            public int parent;
            public Vector3 offset, rot, spin;
            public List<CustomVertex.PositionColored> tris = new List<CustomVertex.PositionColored>();
            public VertexBuffer vb = null;
        }

        Device device;

        List<Joint> joints = new List<Joint>();

        public DirXModel() { }

        public DirXModel(Device device, int id)
        {
            this.device = device;
        }

        /// <summary>
        /// Reads path + file, written with backslashes. No caller shows a meaning for mode and flag.
        /// </summary>
        public void from3DFile(Device device, string path, string file, float scale, int mode, bool flag)
        {
            this.device = device;

            foreach (string line in File.ReadAllLines((path + file).Replace('\\', Path.DirectorySeparatorChar)))
            {
                string[] w = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;

                Func<int, Vector3> vec = i => new Vector3(float.Parse(w[i], CultureInfo.InvariantCulture),
                    float.Parse(w[i + 1], CultureInfo.InvariantCulture), float.Parse(w[i + 2], CultureInfo.InvariantCulture));
                int n = int.Parse(w[1], CultureInfo.InvariantCulture);

                if (w[0] == "joint") joints.Add(new Joint { parent = n, offset = vec(2) * scale });
                if (w[0] == "spin") joints[n].spin = vec(2);
                if (w[0] == "tri")
                    for (int i = 2; i < 11; i += 3)
                        joints[n].tris.Add(new CustomVertex.PositionColored { Position = vec(i) * scale, Color = Color.Gray.ToArgb() });
            }

            foreach (Joint j in joints) if (j.tris.Count > 0)
            {
                j.vb = new VertexBuffer(typeof(CustomVertex.PositionColored), j.tris.Count, device, Usage.WriteOnly,
                    CustomVertex.PositionColored.Format, Pool.Managed);
                j.vb.SetData(j.tris.ToArray(), 0, LockFlags.None);
            }
        }

        /// <summary>The joint's own rotation and offset, then its parents' in turn.</summary>
        Matrix JointMatrix(int joint)
        {
            Joint j = joints[joint];
            Matrix m = Matrix.RotationZ(j.rot.Z) * Matrix.RotationY(j.rot.Y) * Matrix.RotationX(j.rot.X) * Matrix.Translation(j.offset);

            return j.parent == -1 ? m : m * JointMatrix(j.parent);
        }

        /// <summary>The file has one level of detail, so lod is not looked at.</summary>
        public void Draw(int lod)
        {
            Matrix world = device.Transform.World;

            device.SetTexture(0, null);
            device.VertexFormat = CustomVertex.PositionColored.Format;

            for (int i = 0; i < joints.Count; i++) if (joints[i].vb != null)
            {
                device.Transform.World = JointMatrix(i) * world;
                device.SetStreamSource(0, joints[i].vb, 0);
                device.DrawPrimitives(PrimitiveType.TriangleList, 0, joints[i].tris.Count / 3);
            }

            device.Transform.World = world;
        }

        public void Tick(int ms)
        {
            foreach (Joint j in joints) j.rot += j.spin * (ms / 1000.0f);
        }

        public void RotateJoint(int joint, Vector3 rot, bool flag)
        {
            joints[joint].rot = rot;
        }

        /// <summary>The joint's position in model space.</summary>
        public Vector3 JointPosVector(int joint)
        {
            Vector3 pos = new Vector3(0, 0, 0);
            pos.TransformCoordinate(JointMatrix(joint));
            return pos;
        }

        public void Release()
        {
            foreach (Joint j in joints) if (j.vb != null) j.vb.Dispose();
        }
    }

    /// <summary>The screen overlay.</summary>
    public class DirXDisplay
    {
        public List<DisplayRectangle> dr = new List<DisplayRectangle>();

        public void Draw(Device device)
        {
            for (int i = 0; i < dr.Count; i++) dr[i].Draw(device);
        }
    }

    /// <summary>A rectangle in screen pixels from corner (x1, y1) to (x2, y2).</summary>
    public class DisplayRectangle
    {
        VertexBuffer rect;
        Texture texture = null;

        public DisplayRectangle(Device device, float x1, float y1, float x2, float y2, float depth, string texture_file)
        {
            CustomVertex.TransformedTextured[] verts = {
                new CustomVertex.TransformedTextured(x2, y1, depth, 1.0f, 1.0f, 0.0f),
                new CustomVertex.TransformedTextured(x2, y2, depth, 1.0f, 1.0f, 1.0f),
                new CustomVertex.TransformedTextured(x1, y1, depth, 1.0f, 0.0f, 0.0f),
                new CustomVertex.TransformedTextured(x1, y2, depth, 1.0f, 0.0f, 1.0f) };

            rect = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 4, device, Usage.WriteOnly,
                CustomVertex.TransformedTextured.Format, Pool.Managed);
            rect.SetData(verts, 0, LockFlags.None);

            // A missing file leaves the rectangle untextured.
            texture_file = texture_file.Replace('\\', Path.DirectorySeparatorChar);
            if (File.Exists(texture_file)) texture = TextureLoader.FromFile(device, texture_file);
        }

        public void Draw(Device device)
        {
            device.SetTexture(0, texture);
            device.VertexFormat = CustomVertex.TransformedTextured.Format;
            device.SetStreamSource(0, rect, 0);
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }
    }
}
