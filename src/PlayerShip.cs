/*
 * Runs the tactical view around the player's ship, with turrets that swing toward nearby objects,
 * a forward battery that launches projectiles, and objects that take damage and are removed.
 * PlayerShip.Tick drives a frame in order: step movement ticks for the ship, turrets and
 * projectiles, then AutoTarget, which picks targets and applies beam damage, then CheckHits, which
 * applies projectile damage and removes destroyed objects. ShipMoveControl moves both the ship and
 * each SpaceObject. Turrets hold targets as indices into the so list, so CheckHits shifts those
 * indices whenever it removes an object.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DirXObjects;

namespace TacticalView
{
    public class PlayerShip {
        public DirXModel mod;

        public Device device;

        Material mat;

        public ShipMoveControl smc = new ShipMoveControl();

        public List<Turret> tur = new List<Turret>();
        public List<Projectile> proj = new List<Projectile>();

        public List<SpaceObject> so = new List<SpaceObject>();

        /// <summary>
        /// Battery cooldown in movement steps; FireBattery sets it to 100 and Tick counts it down
        /// once per step.
        /// </summary>
        public int bat_cdown = 0;

        public PlayerShip(Device device)
        {
            mod = new DirXModel(device, 1);
            mod.from3DFile(device, "sosu\\", "models\\ships\\ship01.vel", 1.0f, -2, true);

            smc.Rot = new Vector3(0, 0, 0);

            // Two forward turrets (0°) on joints 1 and 3 and one aft turret (180°) on joint 5,
            // each able to swing 105° either side.
            tur.Add(new Turret(device, 0, 105, 1));
            tur.Add(new Turret(device, 0, 105, 3));

            tur.Add(new Turret(device, 180, 105, 5));

            this.device = device;
        }

        /// <summary>
        /// step is the number of movement steps this frame; targeting, hit checks and joint
        /// rotation then run once.
        /// </summary>
        public void Tick(int step)
        {
            for (int i = 0; i < step; i++)
            {
                smc.Move();

                for (int j = 0; j < tur.Count; j++) tur[j].Tick();

                for (int j = 0; j < proj.Count; j++)
                {
                    proj[j].Tick();

                    if (proj[j].dist >= proj[j].max_dist)
                    {
                        proj[j].Dispose();
                        // After a removal the index steps back so the element shifted into slot j
                        // is not skipped; projectiles expire after travelling max_dist from
                        // launch.
                        proj.RemoveAt(j);
                        j--;
                    }
                }

                if (bat_cdown > 0) bat_cdown--;
            }

            mod.Tick(step * 10);

            AutoTarget();
            
            CheckHits();

            // Turret angles go to their model joints in radians relative to the hull, after the
            // model animation tick.
            for (int i = 0; i < tur.Count; i++) mod.RotateJoint(tur[i].joint, new Vector3(0, 0, tur[i].Rot), true);
        }

        /// <summary>
        /// Clears all targets, then offers each object within 80 units to every turret as a
        /// whole-degree bearing relative to the heading; each turret keeps the last object inside
        /// its arc. E.g. an object along +Y (90°) with heading 0.5 rad (28° after truncation) gives
        /// about 62.
        /// </summary>
        public void AutoTarget()
        {
            int max_r = 80;

            for (int i = 0; i < tur.Count; i++) tur[i].has_target = false;

            int targ_rot;

            for (int i = 0; i < so.Count; i++ ) if ((smc.Trans-so[i].smc.Trans).Length() < max_r) {
                targ_rot = (int)(180 / Math.PI * Math.Atan2(so[i].smc.Trans.Y - smc.Trans.Y, so[i].smc.Trans.X - smc.Trans.X));
                targ_rot -= (int)(180 / Math.PI * smc.Rot.Z);
                for (int j = 0; j < tur.Count; j++) tur[j].SetTarget(targ_rot, 0, i);
            }

            Vector3 pos;

            // Only turrets already pointing at their target fire; the joint position is turned by
            // the heading and offset by the ship position to give the beam's world start.
            for (int i = 0; i < tur.Count; i++) if(tur[i].targeted && tur[i].targ_ind != -1)
            {
                pos = mod.JointPosVector(tur[i].joint);
                pos.TransformCoordinate(Matrix.RotationZ(smc.Rot.Z));
                pos = pos + smc.Trans;

                if (tur[i].targ_type == 0)
                {
                    // FireBeams returns true only on the step a shot starts, so each shot deals
                    // damage once even though the beam stays visible longer.
                    if(tur[i].FireBeams(pos, so[tur[i].targ_ind].smc.Trans)) so[tur[i].targ_ind].hp -= tur[i].damage;
                }
            }
        }

        public void FireBattery(Vector3 targ)
        {
            // The battery fires only when the target lies within 0.2 radians of the heading and
            // the cooldown has run out; the difference is wrapped into -π..π.
            if (bat_cdown == 0)
                if (Math.Abs(Math.IEEERemainder(Math.Atan2(targ.Y - smc.Trans.Y, targ.X - smc.Trans.X) - smc.Rot.Z, 2 * Math.PI)) < 0.2f)
                {
                    // The projectile starts at joint 7, placed in world space the same way as
                    // turret beams.
                    Vector3 ppos = mod.JointPosVector(7);
                    ppos.TransformCoordinate(Matrix.RotationZ(smc.Rot.Z));
                    ppos = ppos + smc.Trans;
                    proj.Add(new Projectile(device, 0, ppos, targ));

                    bat_cdown = 100;
                }
        }

        public void CheckHits()
        {
            // check projectile hits
            for (int i = 0; i < so.Count; i++) 
                for (int j = 0; j < proj.Count; j++)
                {
                    // A hit is any projectile within the object's diameter of its center; the
                    // projectile is removed at once so it damages only one object.
                    if ((proj[j].Trans - so[i].smc.Trans).Length() < so[i].diameter)
                    {
                        so[i].hp -= proj[j].damage;
                        proj[j].Dispose();
                        proj.RemoveAt(j);
                        j--;
                    }
                }

            // remove destroyed objects
            for (int i = 0; i < so.Count; i++) if (so[i].hp <= 0)
            {
                // disable removed targets
                for (int j = 0; j < tur.Count; j++)
                {
                    // Turrets aiming at a removed object drop it; those aiming at a later index
                    // move down by one, e.g. removing index 2 turns a targ_ind of 4 into 3, so it
                    // still names the same object.
                    if (tur[j].targ_ind == i) tur[j].RemoveTarget();
                    else if (tur[j].targ_ind > i) tur[j].targ_ind--;
                }

                so[i].Dispose();
                so.RemoveAt(i);
                i--;
            }
        }

        public void Draw()
        {
            // Rotations apply Z, then Y, then X, before translation.
            device.Transform.World = Matrix.RotationZ(smc.Rot.Z) * Matrix.RotationY(smc.Rot.Y) * Matrix.RotationX(smc.Rot.X) * Matrix.Translation(smc.Trans);
            mod.Draw(-1);  //full detail

            for (int i = 0; i < proj.Count; i++) proj[i].Draw(device);

            // World is reset to identity because the laser buffers already hold world coordinates
            // written by FireBeams.
            device.Transform.World = Matrix.Identity;
            device.Transform.World *= Matrix.Translation(new Vector3(0,0,0));

            device.VertexFormat = CustomVertex.PositionColored.Format;

            mat.Ambient = System.Drawing.Color.Red;
            mat.Diffuse = System.Drawing.Color.Red;

            device.Material = mat;

            device.SetTexture(0, null);

            // Beams are drawn only for turrets on target; between shots the buffer holds a
            // zero-length line at the turret.
            for(int i = 0; i < tur.Count; i++) if (tur[i].targeted)
            {
                device.SetStreamSource(0, tur[i].laser, 0);
                device.DrawPrimitives(PrimitiveType.LineList, 0, 1);
            }
        }
    }

    /// <summary>
    /// Travels in a straight line from its launch point toward the aim point; only type 0, a slug,
    /// gets a model and speed.
    /// </summary>
    public class Projectile
    {
        public Vector3 Trans;
        public Vector3 speed;

        public Vector3 Rot;

        public DirXModel mod;

        public Vector3 org;

        public int type;

        public int max_dist;

        public float damage = 150;

        public Projectile(Device device, int type, Vector3 pos, Vector3 targ)
        {
            this.type = type;

            if (type == 0)
            {
                mod = new DirXModel(device, 2);
                mod.from3DFile(device, "sosu\\", "models\\ships\\slug01.vel", 1.0f, -2, true);

                // Joint 0 of the model is turned to face the target; Rot stays zero, so Draw adds
                // no further rotation.
                mod.RotateJoint(0, new Vector3(0, 0, (float)Math.Atan2(targ.Y - pos.Y, targ.X - pos.X)), true);

                Trans = pos;

                org = pos;

                // 0.15 units per tick along the aim line; with max_dist 120, a slug lives 800
                // ticks.
                speed = targ - pos;
                speed.Normalize();
                speed *= 0.15f;

                max_dist = 120;
            }
        }

        public void Tick()
        {
            Trans += speed;

            mod.Tick(10);
        }

        public void Draw(Device device)
        {
            device.Transform.World = Matrix.RotationZ(Rot.Z) * Matrix.RotationY(Rot.Y) * Matrix.RotationX(Rot.X) * Matrix.Translation(Trans);    
            mod.Draw(-1);  //full detail
        }

        public void Dispose()
        {
            if (mod != null) mod.Release();
        }

        /// <summary>
        /// Distance from the launch point, compared against max_dist in PlayerShip.Tick.
        /// </summary>
        public float dist
        {
            get { return (Trans - org).Length(); }
        }
    }

    /// <summary>
    /// Angles are whole degrees relative to the ship's heading; rot moves one degree per Tick
    /// toward targ_rot while a target is held, otherwise back toward def_rot.
    /// </summary>
    public class Turret {
        int def_rot;
        int limit_rot;
        int rot;

        int targ_rot;

        /// <summary>
        /// Shot interval in movement steps, and the steps left until the next shot.
        /// </summary>
        public int max_cooldown;
        public int act_cooldown;

        /// <summary>
        /// World point where the current beam ends, jittered around the target when a shot starts.
        /// </summary>
        public Vector3 target;

        public bool has_target = false;
        /// <summary>
        /// has_target means a target was accepted this frame; targeted means rot has reached
        /// targ_rot.
        /// </summary>
        public bool targeted = false;

        public int type = 0;
        public int joint = -1;

        public int targ_type = -1;
        public int targ_ind = -1;

        /// <summary>
        /// Two-vertex line in world coordinates, rewritten by FireBeams and drawn by
        /// PlayerShip.Draw.
        /// </summary>
        public VertexBuffer laser = null;
        CustomVertex.PositionColored[] verts = new CustomVertex.PositionColored[2];

        // One generator for all turrets, so beams fired in the same tick scatter differently.
        public static Random ra1 = new Random();

        public float damage = 20;

        public Turret(Device device, int def_rot, int limit_rot, int joint)
        {
            this.def_rot = def_rot;
            this.limit_rot = limit_rot;

            this.rot = def_rot;

            this.joint = joint;

            max_cooldown = 300;
            act_cooldown = 0;

            laser = new VertexBuffer(typeof(CustomVertex.PositionColored), 2, device, Usage.Dynamic | Usage.WriteOnly,
                CustomVertex.PositionColored.Format, Pool.Default);

            verts[0].Position = new Vector3(0, 0, 0);
            verts[0].Color = System.Drawing.Color.FromArgb(200, 200, 20, 30).ToArgb();
            verts[1].Position = new Vector3(0, 0, 0);
            verts[1].Color = System.Drawing.Color.FromArgb(200, 200, 20, 30).ToArgb();
            laser.SetData(verts, 0, LockFlags.None);
        }

        /// <summary>
        /// Accepts the bearing if it, or it plus or minus 360, lies strictly inside def_rot ±
        /// limit_rot, and stores that form. E.g. the aft turret covers 75..285; -90 fails, but
        /// -90+360 = 270 fits, so targ_rot becomes 270. Outside the arc, nothing changes.
        /// </summary>
        public void SetTarget(int targ_rot, int targ_type, int targ_ind)
        {
            bool in_range = false;

            if (def_rot - limit_rot < targ_rot && def_rot + limit_rot > targ_rot )
            {
                this.targ_rot = targ_rot;
                in_range = true;
            }

            if (def_rot - limit_rot < targ_rot + 360 && def_rot + limit_rot > targ_rot + 360)
            {
                this.targ_rot = targ_rot + 360;
                in_range = true;
            }

            if (def_rot - limit_rot < targ_rot - 360 && def_rot + limit_rot > targ_rot - 360)
            {
                this.targ_rot = targ_rot - 360;
                in_range = true;
            }

            if (in_range)
            {
                has_target = true;

                this.targ_type = targ_type;
                this.targ_ind = targ_ind;
            }
        }

        /// <summary>
        /// Clears the target once its object is removed, so no stale index stays in use.
        /// </summary>
        public void RemoveTarget()
        {
            has_target = false;
            targeted = false;

            targ_type = -1;
            targ_ind = -1;
        }

        /// <summary>
        /// At zero cooldown, starts a shot and offsets the end point by -2.5 to 2.4 on each axis in
        /// 0.1 steps. The beam shows while act_cooldown is above max_cooldown - 100, the first 100
        /// steps after a shot; otherwise the line collapses onto source.
        /// </summary>
        public bool FireBeams(Vector3 source, Vector3 targ)
        {
            bool fired = false;

            if (act_cooldown == 0)
            {
                fired = true;

                act_cooldown = max_cooldown;
                target = targ + new Vector3((ra1.Next(50) / 10.0f) - 2.5f, (ra1.Next(50) / 10.0f) - 2.5f, (ra1.Next(50) / 10.0f) - 2.5f);
            }

            if (act_cooldown > max_cooldown - 100 && act_cooldown <= max_cooldown)
            {
                verts[0].Position = source;
                verts[1].Position = target;
                verts[0].Color = System.Drawing.Color.FromArgb(200, 200, 20, 30).ToArgb();
            }
            else {
                verts[0].Position = source;
                verts[1].Position = source;
            }

            laser.SetData(verts, 0, LockFlags.None);

            return fired;
        }

        /// <summary>
        /// Runs once per movement step: turn one degree toward the target or default angle, update
        /// targeted, then count down the cooldown.
        /// </summary>
        public void Tick()
        {
            if (has_target && rot < targ_rot) rot++;
            if (has_target && rot > targ_rot) rot--;

            if (!has_target && rot < def_rot) rot++;
            if (!has_target && rot > def_rot) rot--;

            // The exact equality is reached because rot and targ_rot are integers and rot moves by
            // one.
            if (has_target && rot == targ_rot) targeted = true; else targeted = false;

            if (act_cooldown > 0) act_cooldown--;
        }

        /// <summary>
        /// rot in radians, for joint rotation.
        /// </summary>
        public float Rot{
            get { return (float)(rot / 180.0f * Math.PI); }
        }
    }

    /// <summary>
    /// Per-step motion for the player ship and space objects: thrust sets a target value that accel
    /// approaches slowly, drift adds a fixed world-space velocity, and rot_speed spins all three
    /// axes.
    /// </summary>
    public class ShipMoveControl
    {
        public Vector3 Trans;
        public Vector3 Rot;

        public Vector3 speed;
        public Vector3 accel;

        public Vector3 rot_speed;

        public Vector3 oaccel;

        public float fthrust = 0;
        public float rthrust = 0;

        public float fdrift = 0;
        public float rdrift = 0;

        public float speed_factor = 0.05f;

        public float max_thrust = 5;

        public ShipMoveControl()
        {
            Trans = new Vector3(0, 0, 0);
            Rot = new Vector3(0, 0, 0);

            speed = new Vector3(0, 0, 0);
            accel = new Vector3(0, 0, 0);
        }

        public void Move()
        {
            if (rthrust > max_thrust) rthrust = max_thrust;
            if (rthrust < -max_thrust) rthrust = -max_thrust;
            if (fthrust > max_thrust) fthrust = max_thrust;
            if (fthrust < -max_thrust) fthrust = -max_thrust;

            // Positive rthrust turns clockwise; at the clamped maximum of 5 this is 0.002 radians
            // per step.
            Rot.Z += rthrust / -2500.0f;

            // Keeps the previous smoothed value for the blend below.
            oaccel = new Vector3(accel.X, accel.Y, accel.Z);

            // Points along the heading for positive fthrust and backward for negative; its length
            // becomes |fthrust| × 0.5.
            accel = new Vector3(fthrust, 0, 0);
            accel.TransformCoordinate(Matrix.RotationZ(Rot.Z));
            accel.Normalize();
            accel *= Math.Abs(fthrust) * 0.5f;

            // Mixes 0.2% of the new value with 99.8% of the old, so accel moves gradually; e.g.
            // from rest with fthrust 5 the target is 2.5 and the first step gives 0.005.
            accel = (accel + 499 * oaccel) * 0.002f;

            // Speed is recomputed each step, not accumulated, so the smoothed accel acts as a
            // velocity; fdrift and rdrift act along world X and Y whatever the heading, e.g.
            // fdrift 0.3 alone moves 0.015 per step along X.
            speed = (accel + new Vector3(fdrift, rdrift, 0)) * speed_factor;

            Trans += speed;
            Rot += rot_speed;

            // Heading is wrapped once it passes half a turn either way, so it stays within -π to π.
            if (Rot.Z > Math.PI) Rot.Z = Rot.Z - (float)(2 * Math.PI);
            if (Rot.Z < -Math.PI) Rot.Z = Rot.Z + (float)(2 * Math.PI);
        }
    }

    /// <summary>
    /// Space object with hit points, an 8-unit hit diameter and the player ship, used to keep it
    /// near the player along X; only type 0, an asteroid, is set up.
    /// </summary>
    public class SpaceObject
    {
        public ShipMoveControl smc = new ShipMoveControl();
        public DirXModel mod;
        Random ra1;

        PlayerShip ps;

        public int vis_dist = 500;

        public float diameter = 8;

        public float hp = 1000;

        public StatusBar sb;

        public SpaceObject(Device device, int type, PlayerShip ps, int seed)
        {
            ra1 = new Random(seed);

            // asteroids
            if (type == 0)
            {
                mod = new DirXModel(device, ra1.Next(seed));
                // Chooses one of five asteroid models, numbered 01 to 05.
                int spec = ra1.Next(5) + 1;
                mod.from3DFile(device, "sosu\\", String.Format("models\\space\\asteroid{0:00}.vel", spec), 1.0f, -2, true);

                // Each axis spins at 0 to 99/80000 radians per step.
                smc.rot_speed = new Vector3(ra1.Next(100) / 80000.0f, ra1.Next(100) / 80000.0f, ra1.Next(100) / 80000.0f);

                // The start point is drawn at random and redrawn until at least 10 units from the
                // origin, with each coordinate in -500..499; Trans starts at zero, so at least one
                // draw happens.
                smc.fdrift = 0.3f;
                smc.fthrust = 0.1f;

                // generate random coords
                while (smc.Trans.Length() < 10) smc.Trans = new Vector3(ra1.Next(2 * vis_dist) - vis_dist, ra1.Next(2 * vis_dist) - vis_dist, 0);

                // center for debugging
                if (seed == 0) smc.Trans = new Vector3(0, 30, 0);
            }

            this.ps = ps;

            sb = new StatusBar(device, smc.Trans, (int)hp, 1000);
        }

        /// <summary>
        /// Each step moves the object and shifts X by 1000 once it is more than 500 from the
        /// player's X, e.g. 501 ahead of a player at X 0 becomes -499; Y is not wrapped.
        /// </summary>
        public void Tick(int step) {
            for (int i = 0; i < step; i++)
            {
                smc.Move();
                if (smc.Trans.X > ps.smc.Trans.X + vis_dist) smc.Trans.X = smc.Trans.X - vis_dist * 2;
                if (smc.Trans.X < ps.smc.Trans.X - vis_dist) smc.Trans.X = smc.Trans.X + vis_dist * 2;
            }
        }

        public void Draw(Device device)
        {
            device.Transform.World = 
                Matrix.RotationZ(smc.Rot.Z) * Matrix.RotationY(smc.Rot.Y) * Matrix.RotationX(smc.Rot.X) *
                Matrix.Translation(smc.Trans);

            mod.Draw(-1);  //full detail
        }

        /// <summary>
        /// Releases the model and disposes the status bar's bars unless already disposed; CheckHits
        /// calls this before removing the object.
        /// </summary>
        public void Dispose()
        {
            mod.Release();

            if(!sb.bars.Disposed) sb.bars.Dispose();
        }
    }
}
