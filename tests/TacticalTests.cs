/*
 * Checks the tactical scene without the form: steering, shells, turret beams and leaving the view.
 * xUnit builds a new instance for each test, so every test starts from a fresh TScene cut down to
 * one asteroid, rock, whose position and hp the tests set and read. Private state, such as a
 * model's vertex buffer, is reached by reflection.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DirXObjects;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace TacticalView.Tests
{
    public class TacticalTests
    {
        Device device = Game.Device();
        TScene scene;
        SpaceObject rock;

        public TacticalTests()
        {
            scene = new TScene(device);

            // Only the asteroid made with seed 0 stays: it starts at (0, 30), 90 degrees left of the ship.
            scene.so.RemoveRange(0, scene.so.Count - 1);
            rock = scene.so[0];
        }

        void Press(params Keys[] keys)
        {
            foreach (Keys k in keys) scene.KeyPressed(new KeyEventArgs(k));
        }

        void Ticks(int n)
        {
            for (int i = 0; i < n; i++) scene.Tick(1);
        }

        [Fact]
        public void WMovesTheShipAndAAndDTurnIt()
        {
            Press(Keys.W, Keys.A);
            Ticks(500);

            // With one press of A the expected heading after 500 ticks is 0.2, that is 0.0004
            // radians a tick; two presses of D then leave a net turn the other way.
            float heading = scene.ps.smc.Rot.Z;
            Assert.True(scene.ps.smc.Trans.X > 1 && scene.ps.smc.Trans.Y > 0);
            Assert.Equal(0.2f, heading, 3);

            Press(Keys.D, Keys.D);
            Ticks(100);
            Assert.True(scene.ps.smc.Rot.Z < heading);
        }

        [Fact]
        public void AClickAheadFiresAShellThatHitsAnAsteroidInItsPath()
        {
            // Straight ahead of the ship along X, on the line a shell fired at it follows.
            rock.smc.Trans = new Vector3(100, 0, 0);

            scene.MouseDown(new Vector3(100, 0, 0), new Vector2(400, 300));
            Assert.Single(scene.ps.proj);

            // A shell model with geometry, so that its release shows in its vertex buffer.
            string dir = Path.Combine(Path.GetTempPath(), "vel-test");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "slug.vel"), "joint -1 0 0 0\ntri 0 0 0 0 1 0 0 0 1 0\n");
            // The shell's model is swapped for one with a triangle, so it has a vertex buffer
            // whose Disposed flag shows it was released.
            DirXModel slug = scene.ps.proj[0].mod = new DirXModel(device, 2);
            slug.from3DFile(device, dir + "\\", "slug.vel", 1.0f, -2, true);
            IList joints = (IList)typeof(DirXModel).GetField("joints", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(slug);
            VertexBuffer vb = (VertexBuffer)joints[0].GetType().GetField("vb").GetValue(joints[0]);

            Ticks(800);
            Assert.Empty(scene.ps.proj);
            Assert.Equal(850, rock.hp);
            Assert.True(vb.Disposed);
        }

        [Fact]
        public void AnAsteroidAt0HpIsRemovedAndTheTurretsKeepTheirTarget()
        {
            SpaceObject dead = new SpaceObject(device, 0, scene.ps, 1);
            dead.smc.Trans = new Vector3(300, 300, 0);
            // The far-off entry goes in front, so the rock moves to index 1, and turret 0's target
            // is kept as an index.
            scene.so.Insert(0, dead);
            Ticks(1);
            Assert.Equal(1, scene.ps.tur[0].targ_ind);

            dead.hp = 0;
            Ticks(1);
            Assert.DoesNotContain(dead, scene.so);
            // After the removal the rock is back at index 0, so the turret's index must have moved
            // down with it.
            Assert.Same(rock, scene.so[scene.ps.tur[0].targ_ind]);
        }

        [Fact]
        public void ATurretTurnsOntoAnAsteroidInItsArcAndItsBeamTakes20Hp()
        {
            // 150 degrees off the bow: only the rear turret (180 ± 105) reaches it.
            rock.smc.Trans = new Vector3(30 * (float)Math.Cos(150 * Math.PI / 180), 30 * (float)Math.Sin(150 * Math.PI / 180), 0);

            Ticks(100);
            Assert.Equal(980, rock.hp);
            // tur[2] is the rear turret: its angle must end near 150 degrees and vertex 1 of its
            // beam near the asteroid.
            Assert.InRange(scene.ps.tur[2].Rot * 180 / Math.PI, 140, 160);
            Vector3 beam_end = ((CustomVertex.PositionColored[])scene.ps.tur[2].laser.Data)[1].Position;
            Assert.InRange((beam_end - rock.smc.Trans).Length(), 0, 5);
        }

        [Fact]
        public void PastHalfATurnTheBatteryFiresAheadAndTheRearTurretTakesAnAsteroidBehind()
        {
            rock.smc.Trans = new Vector3(300, 300, 0);
            Press(Keys.A, Keys.A, Keys.A, Keys.A, Keys.A);

            // 0.002 radians a step: just short of half a turn, then a point just across the seam.
            scene.Tick(1560);
            // 1560 * 0.002 = 3.12 radians, just under pi; adding 0.1 gives 3.22, past pi, where
            // angles wrap to -pi.
            double aim = scene.ps.smc.Rot.Z + 0.1;
            scene.MouseDown(scene.ps.smc.Trans + new Vector3(50 * (float)Math.Cos(aim), 50 * (float)Math.Sin(aim), 0), new Vector2(400, 300));
            Assert.Single(scene.ps.proj);

            // On to 340 degrees, then hold: an asteroid 210 degrees off the bow is behind the ship.
            scene.Tick(1410);
            Press(Keys.D, Keys.D, Keys.D, Keys.D, Keys.D);
            // After 2970 steps of 0.002 the heading is 5.94 radians, which wrapped is about -0.34.
            Assert.InRange(scene.ps.smc.Rot.Z, -Math.PI, Math.PI);
            // 210 degrees off the bow lies inside the rear turret's 75 to 285 degree arc.
            double behind = scene.ps.smc.Rot.Z + 210 * Math.PI / 180;
            rock.smc.Trans = scene.ps.smc.Trans + new Vector3(30 * (float)Math.Cos(behind), 30 * (float)Math.Sin(behind), 0);
            float hp = rock.hp;

            Ticks(100);
            Assert.Equal(hp - 20, rock.hp);
        }

        [Fact]
        public void EscapeOrAClickOnTheMenuButtonLeavesTheViewAndAClickElsewhereDoesNot()
        {
            // The pixel decides: (400, 300), as in the firing clicks, does not leave, while (20,
            // 20) near the top left corner does, with the world point at the origin.
            scene.MouseDown(new Vector3(50, 0, 0), new Vector2(400, 300));
            Assert.False(scene.exit_tmode);

            scene.MouseDown(new Vector3(0, 0, 0), new Vector2(20, 20));
            Assert.True(scene.exit_tmode);

            scene.exit_tmode = false;
            Press(Keys.Escape);
            Assert.True(scene.exit_tmode);
        }
    }
}
