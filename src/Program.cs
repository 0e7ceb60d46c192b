/*
 * Everything here shares one Direct3D device and one camera rule: look straight down at the plane
 * z = 0. The tactical scene takes every tick, key and click while tscene is set; otherwise the map
 * does. ScreenToWorld turns pixels into points on that plane. WorldToScreen turns points into
 * pixels using the view and projection that GameTick set on the last frame, so a tick must run
 * before it is used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace TacticalView
{
    /// <summary>
    /// The game window: it opens on the galaxy map, T opens the tactical view, and each 10 ms tick
    /// steps the current scene once and draws it.
    /// </summary>
    public class GameForm : Form
    {
        public Device device;
        public MapScene map;
        public TScene tscene = null;

        Timer timer = new Timer();

        /// <summary>
        /// Vertical field of view of 45 degrees, read both by the projection and by ScreenToWorld,
        /// so the two agree.
        /// </summary>
        float fov = (float)Math.PI / 4;
        // The tactical camera hangs this high over the player ship.
        float tcam_d = 100.0f;

        public GameForm()
        {
            Text = "TacticalView";
            ClientSize = new Size(800, 600);

            PresentParameters pp = new PresentParameters();
            pp.Windowed = true;
            pp.SwapEffect = SwapEffect.Discard;
            device = new Device(0, DeviceType.Hardware, this, CreateFlags.SoftwareVertexProcessing, pp);

            map = new MapScene(device);

            KeyDown += GameKeyDown;
            MouseMove += GameMouseMove;
            MouseDown += GameMouseDown;
            MouseWheel += GameMouseWheel;

            timer.Interval = 10;
            timer.Tick += GameTick;
            timer.Start();
        }

        /// <summary>The camera looks straight down from here onto (X, Y, 0).</summary>
        Vector3 Eye
        {
            get
            {
                // On the map the height is CamD, which the wheel and arrow keys scale; in the
                // tactical view the camera follows the ship at the fixed tcam_d.
                if (tscene == null) return new Vector3(map.CamX, map.CamY, map.CamD);
                return new Vector3(tscene.ps.smc.Trans.X, tscene.ps.smc.Trans.Y, tcam_d);
            }
        }

        float Aspect { get { return (float)ClientSize.Width / ClientSize.Height; } }

        /// <summary>The point on the plane z = 0 that the camera shows at a pixel.</summary>
        public Vector3 ScreenToWorld(int x, int y)
        {
            Vector3 eye = Eye;
            // h is half the height of the plane z = 0 in view: at eye.Z = 100 and fov = pi/4, h =
            // 100 * tan(pi/8) ≈ 41.4. Pixels map to -1..1 (y flipped, since pixels grow downward)
            // times h, and times the aspect for x. On 800 x 600, pixel (800, 0) gives eye + (55.2,
            // 41.4).
            float h = eye.Z * (float)Math.Tan(fov / 2);

            return new Vector3(eye.X + (2.0f * x / ClientSize.Width - 1) * h * Aspect, eye.Y + (1 - 2.0f * y / ClientSize.Height) * h, 0);
        }

        /// <summary>The pixel at which the last frame's camera shows a point.</summary>
        public Vector3 WorldToScreen(Vector3 pos)
        {
            // TransformCoordinate divides by w, which leaves x and y in -1..1 across the view; the
            // return maps that range back to pixels.
            pos.TransformCoordinate(device.Transform.View * device.Transform.Projection);

            return new Vector3((pos.X + 1) / 2 * ClientSize.Width, (1 - pos.Y) / 2 * ClientSize.Height, 0);
        }

        public void GameTick(object sender, EventArgs e)
        {
            if (tscene != null)
            {
                tscene.Tick(1);
                // The scene is dropped after its own tick, so the frame this call draws already
                // uses the map camera.
                if (tscene.exit_tmode) tscene = null;
            }
            else map.Tick(1);

            device.Clear(ClearFlags.Target, Color.Black, 1.0f, 0);
            device.BeginScene();

            Vector3 eye = Eye;
            device.Transform.View = Matrix.LookAtRH(eye, new Vector3(eye.X, eye.Y, 0), new Vector3(0, 1, 0));
            device.Transform.Projection = Matrix.PerspectiveFovRH(fov, Aspect, 0.1f, 1000.0f);
            device.Transform.World = Matrix.Identity;

            if (tscene == null) map.Draw();
            else
            {
                tscene.Draw(device);

                // Each entry of so has its sb placed at the pixel of its position, given its hp
                // and 1000, and drawn after the scene.
                for (int i = 0; i < tscene.so.Count; i++)
                {
                    tscene.so[i].sb.Assign(device, WorldToScreen(tscene.so[i].smc.Trans), (int)tscene.so[i].hp, 1000);
                    tscene.so[i].sb.Draw(device);
                }

                tscene.tdisp.Draw(device);
            }

            device.EndScene();
            device.Present();
        }

        public void GameKeyDown(object sender, KeyEventArgs e)
        {
            if (tscene != null)
            {
                tscene.KeyPressed(e);
                return;
            }

            // Each press of T builds a new TScene, so nothing of an earlier tactical view carries
            // over.
            if (e.KeyCode == Keys.T) tscene = new TScene(device);
            if (e.KeyCode == Keys.Escape) map.sys_in = -1;

            // The pan step is a twentieth of the height, the same share of the screen at any zoom:
            // at CamD = 100 a press moves 5 units.
            if (e.KeyCode == Keys.Left) map.CamX -= map.CamD / 20;
            if (e.KeyCode == Keys.Right) map.CamX += map.CamD / 20;
            if (e.KeyCode == Keys.Down) map.CamY -= map.CamD / 20;
            if (e.KeyCode == Keys.Up) map.CamY += map.CamD / 20;
        }

        public void GameMouseMove(object sender, MouseEventArgs e)
        {
            if (tscene == null) map.MousePosition(ScreenToWorld(e.X, e.Y), false);
        }

        public void GameMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;

            if (tscene == null) map.MousePosition(ScreenToWorld(e.X, e.Y), true);
            else tscene.MouseDown(ScreenToWorld(e.X, e.Y), new Vector2(e.X, e.Y));
        }

        public void GameMouseWheel(object sender, MouseEventArgs e)
        {
            // Each wheel event scales the height by 0.9 or 1.1, whatever the size of Delta.
            if (tscene == null) map.CamD *= e.Delta > 0 ? 0.9f : 1.1f;
        }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new GameForm());
        }
    }
}
