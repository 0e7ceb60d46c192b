/*
 * Runs the strategic map in two modes chosen by sys_in: -1 is the galaxy view, where star icons
 * can be hovered and clicked, and any other value is an index into ss for the system view, which
 * draws that system's bodies and the player's marker ship. Draw, MousePosition and the Cam
 * properties all branch on sys_in. Clicking a highlighted star sets sys_in and calls
 * ShipLocation.EnterSystem. After that, clicks set the ship's target and Tick moves it toward that
 * target. DrawRectangle supplies the flat quads for backgrounds and icons, and CelestialObjLib
 * supplies the mesh for bodies.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DirXObjects;

namespace TacticalView
{
    public class MapScene
    {
        public List<StarSystem> ss = new List<StarSystem>();

        /// <summary>
        /// A body is drawn once with each library entry whose type and subtype equal its own, so a
        /// body with no match is not drawn.
        /// </summary>
        public List<CelestialObjLib> cob = new List<CelestialObjLib>();

        public DrawRectangle bck_gal;
        public DrawRectangle bck_stars;

        Device device;
        /// <summary>
        /// Index of the system being viewed, or -1 for the galaxy view; separate from shipl.sys_in,
        /// the system the ship is in.
        /// </summary>
        public int sys_in = -1;
        /// <summary>
        /// Index of the star under the mouse in galaxy view, or -1; kept so the highlight can be
        /// undone when the mouse moves off.
        /// </summary>
        public int ss_sel = -1;

        /// <summary>
        /// Separate cameras for the galaxy view and the system view, chosen by the Cam properties;
        /// Z is the camera distance, starting at 50.
        /// </summary>
        Vector3 gpos;
        Vector3 spos;

        public ShipLocation shipl;

        Random ra1 = new Random();

        public MapScene(Device device)   
        {
            this.device = device;

            // The galaxy backdrop is 100 by 120 at depth 0; the star field is larger, 120 by 140,
            // and lies further back at depth -10.
            bck_gal = new DrawRectangle(device, -50.0f, -60.0f, 50.0f, 60.0f, 0.0f, "sosu\\textures\\space\\galaxy01.jpg");
            bck_stars = new DrawRectangle(device, -60.0f, -70.0f, 60.0f, 70.0f, -10.0f, "sosu\\textures\\space\\background02.jpg");

            // Three systems one unit apart, each given its own random seed below 100000.
            ss.Add(new StarSystem(device, 10.0f, 10.0f, ra1.Next(100000)));
            ss.Add(new StarSystem(device, 11.0f, 10.0f, ra1.Next(100000)));
            ss.Add(new StarSystem(device, 10.0f, 11.0f, ra1.Next(100000)));

            cob.Add(new CelestialObjLib(device));

            shipl = new ShipLocation(device);

            // The ship starts in system 0, but sys_in stays -1, so the map opens in galaxy view.
            shipl.EnterSystem(0, ss[0].gx, ss[0].gy);

            gpos = new Vector3(0, 0, 50);
            spos = new Vector3(0, 0, 50);
        }

        public void Tick(int step)
        {
            shipl.Tick(1);
        }

        public void Draw()
        {
            // outside system
            if (sys_in == -1)
            {
                bck_gal.Draw(device);

                for (int i = 0; i < ss.Count; i++) ss[i].grect.Draw(device);
            }

            // inside system
            if (sys_in >= 0)
            {
                bck_stars.Draw(device);

                for (int i = 0; i < ss[sys_in].sb.Count; i++)
                    for (int j = 0; j < cob.Count; j++)
                        if (ss[sys_in].sb[i].type == cob[j].type && ss[sys_in].sb[i].subtype == cob[j].subtype)
                        {
                            // Row-vector order: move out along X by the orbit radius, then rotate
                            // about the system center by rev, converted from degrees; e.g. orbit
                            // 20 and rev 1.74 puts the body 20 units out at about 0.03 radians.
                            device.Transform.World = Matrix.Translation(new Vector3(ss[sys_in].sb[i].orbit, 0, 0)) *
                                Matrix.RotationZ(ss[sys_in].sb[i].rev / 180.0f * (float)Math.PI);

                            cob[j].Draw(device);
                        }
            }

            // The ship is drawn only when the viewed system is the one it is in.
            if (sys_in >= 0 && sys_in == shipl.sys_in)
            {
                shipl.Draw(device);
            }
        }

        public void MousePosition(Vector3 pos, bool l_butt)
        {
            // outside system
            if (sys_in == -1)
            {
                // A star counts as hovered when the pointer is within 0.2 on both axes, the
                // half-size of its icon; if several match, the last one in the list wins.
                int sel = -1;

                for (int i = 0; i < ss.Count; i++)
                    if (Math.Abs(ss[i].gx - pos.X) < 0.2 && Math.Abs(ss[i].gy - pos.Y) < 0.2)
                    {
                        // The hovered star turns white; the previous one goes back to the grey 180
                        // its quad was built with.
                        if (ss_sel != i) ss[i].grect.SetColor(device, 255, 255, 255);

                        sel = i;
                    }

                if (ss_sel != -1 && ss_sel != sel) {
                    ss[ss_sel].grect.SetColor(device, 180, 180, 180);
                }

                ss_sel = sel;

                // Clicking a hovered star opens it, resets the system camera, and moves the ship
                // there so it arrives on the side facing its previous system.
                if (l_butt && ss_sel != -1)
                {
                    spos = new Vector3(0, 0, 50);

                    sys_in = ss_sel;

                    shipl.EnterSystem(sys_in, ss[sys_in].gx, ss[sys_in].gy);
                }
            }

            // inside system
            else if (sys_in >= 0) if(l_butt) shipl.SetTarget(pos);
        }

        /// <summary>
        /// Each Cam property reads and writes the camera of the current view, so each view keeps
        /// its own camera position.
        /// </summary>
        public float CamX
        {
            set { if (sys_in == -1) gpos.X = value; else spos.X = value; }
            get { if (sys_in == -1) return gpos.X; else return spos.X; }
        }
        public float CamY
        {
            set { if (sys_in == -1) gpos.Y = value; else spos.Y = value; }
            get { if (sys_in == -1) return gpos.Y; else return spos.Y; }
        }
        public float CamD
        {
            set { if (sys_in == -1) gpos.Z = value; else spos.Z = value; }
            get { if (sys_in == -1) return gpos.Z; else return spos.Z; }
        }
    }

    /// <summary>
    /// Marker ship: gx,gy is the galaxy position of the last system entered, pos is its position
    /// inside that system, and Tick steers pos toward targ.
    /// </summary>
    public class ShipLocation {
        public float gx;
        public float gy;
        public float gspeed;

        public float rot_z;

        public Vector3 targ;
        public Vector3 speed;
        public Vector3 pos;

        public float max_speed = 0.05f;
        public float accel = 0.001f;

        public int sys_in = -1;

        public DirXModel sicon = new DirXModel();

        public ShipLocation(Device device)
        {
            sicon.from3DFile(device, "sosu\\models\\ships\\", "ship01_small.vel", 1.0f, 0, true);

            gx = 0;
            gy = 0;
        }

        /// <summary>
        /// Places the ship 30 units from the new center, on the side of its old galaxy position,
        /// then records the new position; e.g. going from (10,10) to (11,10), atan2(0,-1) = π gives
        /// pos (-30,0). pos.Z is left unchanged.
        /// </summary>
        public void EnterSystem(int sind, float ssx, float ssy)
        {
            sys_in = sind;

            double angle = Math.Atan2(gy - ssy, gx - ssx);
            pos.X = 30f * (float)Math.Cos(angle);
            pos.Y = 30f * (float)Math.Sin(angle);

            gx = ssx;
            gy = ssy;
        }

        public void Draw(Device device)
        {
            device.Transform.World = Matrix.RotationZ(rot_z) * Matrix.Translation(pos);

            sicon.Draw(-1);
        }

        public void SetTarget(Vector3 ntarg)
        {
            targ = ntarg;
        }

        /// <summary>
        /// Steers in distance bands. Beyond 3 it accelerates up to max_speed 0.05. From 1 to 3 it
        /// still accelerates, but speed is damped by 0.96 while above 0.0125. From 0.1 to 1, speed
        /// is set to 0.01 straight at the target. Within 0.1 it snaps onto the target and stops.
        /// targ starts at the origin, so the ship heads for the system center until a target is
        /// set.
        /// </summary>
        public void Tick(int step)
        {
            if (pos != targ)
            {
                Vector3 pot_speed = targ - pos;
                float distance = pot_speed.Length();

                if (distance > 3.0f)
                {
                    pot_speed.Normalize();
                    pot_speed *= accel;
                    speed += pot_speed;
                    if (speed.Length() > max_speed) speed *= max_speed / speed.Length();
                }

                if (distance <= 3.0f && distance > 1.0f)
                {
                    pot_speed.Normalize();
                    pot_speed *= accel;
                    speed += pot_speed;
                    if (speed.Length() > max_speed * 0.25) speed *= 0.96f;
                }

                if (distance <= 1.0f && distance > 0.1f)
                {
                    pot_speed.Normalize();
                    pot_speed *= accel * 10.0f;
                    speed = pot_speed;
                }

                if (distance <= 0.1f)
                {
                    pos = targ;
                    speed = new Vector3(0, 0, 0);
                }
            }

            pos += speed;

            // Heading follows the velocity; once the ship stops, Atan2(0,0) yields 0 and the icon
            // faces +X.
            rot_z = (float)Math.Atan2(speed.Y, speed.X);
        }
    }

    /// <summary>
    /// A star icon on the galaxy map plus three bodies, all type 0 subtype 0: the star at orbit 0
    /// and planets at orbits 10 and 20.
    /// </summary>
    public class StarSystem {
        public float gx;
        public float gy;

        public List<SpaceBody> sb = new List<SpaceBody>();

        public DrawRectangle grect;

        public Random ra1;

        public StarSystem(Device device, float px, float py, int seed)
        {
            gx = px;
            gy = py;

            // Icon is a 0.4-unit square centered on the system at depth 1, matching the 0.2 hover
            // tolerance.
            grect = new DrawRectangle(device, gx - 0.2f, gy -0.2f, gx + 0.2f, gy + 0.2f, 1.0f, "sosu\\textures\\space\\star01.png");

            ra1 = new Random(seed);

            // main star
            sb.Add(new SpaceBody(0, 0, 0.0f, 0.0f));

            // planet1
            sb.Add(new SpaceBody(0, 0, 10.0f, 0.0f));

            // planet2
            sb.Add(new SpaceBody(0, 0, 20.0f, 1.74f));
        }
    }

    /// <summary>
    /// orbit is the distance from the system center; rev is the angle in degrees that MapScene.Draw
    /// turns the body by.
    /// </summary>
    public class SpaceBody {
        public int type;
        public int subtype;
        public int size;
        public float orbit;
        public float rev;

        public SpaceBody(int type, int subtype, float orbit, float rev)
        {
            this.type = type;
            this.subtype = subtype;

            this.orbit = orbit;
            this.rev = rev;
        }
    }

    /// <summary>
    /// type and subtype stay 0 here, which matches every body StarSystem creates.
    /// </summary>
    public class CelestialObjLib
    {
        public int type;
        public int subtype;

        public Mesh mod;
        Material mat;

        public CelestialObjLib(Device device)
        {
            // Sphere of radius 0.6 with 50 slices and 50 stacks, used for every matching body.
            mod = Mesh.Sphere(device, 0.6f, 50, 50);
        }

        public void Draw(Device device)
        {
            // The material is assigned on every draw because device.Material is shared state that
            // PlayerShip.Draw also sets.
            mat.Ambient = System.Drawing.Color.Silver;
            mat.Diffuse = System.Drawing.Color.Silver;
            mat.Specular = System.Drawing.Color.Silver;

            device.Material = mat;

            mod.DrawSubset(0);
        }
    }

    /// <summary>
    /// Quad in the XY plane at a fixed Z depth, optionally textured, with one vertex colour that
    /// tints it.
    /// </summary>
    public class DrawRectangle
    {
        public float x1, y1, x2, y2;
        VertexBuffer rect;
        Texture texture;
        float depth;
        bool tex_present = false;
        public bool visible = true;

        public int blick = 0;

        public DrawRectangle(Device device, float x1, float y1, float x2, float y2, float depth, string texture_file)
        {
            CustomVertex.PositionColoredTextured[] t_verts;
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
            this.depth = depth;

            t_verts = new CustomVertex.PositionColoredTextured[4];

            rect = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured), 4, device, Usage.Dynamic | Usage.WriteOnly,
                CustomVertex.PositionColoredTextured.Format, Pool.Default);

            // Triangle-strip order (x2,y1), (x2,y2), (x1,y1), (x1,y2) gives two triangles; U runs
            // from 0 at x1 to 1 at x2 and V from 0 at y1 to 1 at y2. Grey 180 dims the texture to
            // about 70% under Draw's modulate.
            t_verts[0] = new CustomVertex.PositionColoredTextured(x2, y1, depth, System.Drawing.Color.FromArgb(180, 180, 180).ToArgb(), 1.0f, 0.0f);
            t_verts[1] = new CustomVertex.PositionColoredTextured(x2, y2, depth, System.Drawing.Color.FromArgb(180, 180, 180).ToArgb(), 1.0f, 1.0f);
            t_verts[2] = new CustomVertex.PositionColoredTextured(x1, y1, depth, System.Drawing.Color.FromArgb(180, 180, 180).ToArgb(), 0.0f, 0.0f);
            t_verts[3] = new CustomVertex.PositionColoredTextured(x1, y2, depth, System.Drawing.Color.FromArgb(180, 180, 180).ToArgb(), 0.0f, 1.0f);

            rect.SetData(t_verts, 0, LockFlags.None);

            // A missing or empty file leaves the quad untextured; the bitmap is opened only to
            // read its size, so the texture loads at its own dimensions with one mip level.
            if (texture_file != "" && System.IO.File.Exists(texture_file))
            {
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(texture_file);

                // load the texture
                texture = TextureLoader.FromFile(device, texture_file,
                    bitmap.Width, bitmap.Height, 1, 0, Format.A8B8G8R8, Pool.Managed,
                    Filter.None, Filter.None, 0);

                tex_present = true;

                bitmap.Dispose();
            }
        }

        /// <summary>
        /// Disposes the current texture before loading the new one; an empty name leaves the quad
        /// untextured.
        /// </summary>
        public void SetTexture(Device device, string tfile)
        {
            if (tex_present)
            {
                texture.Dispose();

                tex_present = false;
            }

            if (tfile != "")
            {
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(tfile);

                // load the texture
                texture = TextureLoader.FromFile(device, tfile,
                    bitmap.Width, bitmap.Height, 1, 0, Format.A8B8G8R8, Pool.Managed,
                    Filter.None, Filter.None, 0);

                tex_present = true;

                bitmap.Dispose();
            }
        }

        /// <summary>
        /// Rewrites all four vertices with the constructor's positions and texture coordinates,
        /// changing only the colour; this is how hover highlighting is done.
        /// </summary>
        public void SetColor(Device device, int r, int g, int b)
        {
            CustomVertex.PositionColoredTextured[] t_verts;

            t_verts = new CustomVertex.PositionColoredTextured[4];

            if (rect == null) rect = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured), 4, device, Usage.Dynamic | Usage.WriteOnly,
                CustomVertex.PositionColoredTextured.Format, Pool.Default);

            t_verts[0] = new CustomVertex.PositionColoredTextured(x2, y1, depth, System.Drawing.Color.FromArgb(r, g, b).ToArgb(), 1.0f, 0.0f);
            t_verts[1] = new CustomVertex.PositionColoredTextured(x2, y2, depth, System.Drawing.Color.FromArgb(r, g, b).ToArgb(), 1.0f, 1.0f);
            t_verts[2] = new CustomVertex.PositionColoredTextured(x1, y1, depth, System.Drawing.Color.FromArgb(r, g, b).ToArgb(), 0.0f, 0.0f);
            t_verts[3] = new CustomVertex.PositionColoredTextured(x1, y2, depth, System.Drawing.Color.FromArgb(r, g, b).ToArgb(), 0.0f, 1.0f);

            rect.SetData(t_verts, 0, LockFlags.None);
        }

        public void Draw(Device device)
        {
            if (visible)
            {
                // Texture colour and alpha are multiplied by the vertex colour, so SetColor tints
                // textured quads too.
                if (tex_present)
                {
                    device.SetTexture(0, texture);
                    device.TextureState[0].ColorOperation = TextureOperation.Modulate;
                    device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
                    device.TextureState[0].ColorArgument2 = TextureArgument.Diffuse;
                    device.TextureState[0].AlphaOperation = TextureOperation.Modulate;
                    device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;
                    device.TextureState[0].AlphaArgument2 = TextureArgument.Diffuse;
                }
                else device.SetTexture(0, null);

                // draw items
                device.VertexFormat = CustomVertex.PositionColoredTextured.Format;
                device.SetStreamSource(0, rect, 0);
                device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            }
        }
    }

}
