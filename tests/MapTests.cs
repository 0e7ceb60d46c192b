/*
 * Checks the map's hover, click and in-system flight, and DirXModel's chain of joints, reading
 * what would be drawn out of stub vertex buffers that keep a copy of their data.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using DirXObjects;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace TacticalView.Tests
{
    public class MapTests
    {
        Device device = Game.Device();

        /// <summary>
        /// Reads the private rect buffer by reflection and takes the colour of its first vertex as
        /// the tint.
        /// </summary>
        static Color Tint(DrawRectangle r)
        {
            VertexBuffer rect = (VertexBuffer)typeof(DrawRectangle).GetField("rect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(r);
            return Color.FromArgb(((CustomVertex.PositionColoredTextured[])rect.Data)[0].Color);
        }

        [Fact]
        public void HoverLightsAStarAndAClickEntersItsSystem()
        {
            MapScene map = new MapScene(device);

            map.MousePosition(new Vector3(11.1f, 10, 0), false);
            Assert.Equal(Color.White.ToArgb(), Tint(map.ss[1].grect).ToArgb());
            map.MousePosition(new Vector3(5, 5, 0), false);
            Assert.Equal(180, Tint(map.ss[1].grect).R);

            // The ship comes from the system at (10, 10), west of the one at (11, 10).
            map.MousePosition(new Vector3(11, 10, 0), true);
            Assert.Equal(1, map.sys_in);
            Assert.Equal(1, map.shipl.sys_in);
            Assert.Equal(-30, map.shipl.pos.X, 3);
            Assert.Equal(0, map.shipl.pos.Y, 3);
            // The click that enters the system sets no course.
            Assert.NotEqual(new Vector3(11, 10, 0), map.shipl.targ);
        }

        [Fact]
        public void ACourseSetInsideASystemIsFlownToAStop()
        {
            MapScene map = new MapScene(device);
            map.MousePosition(new Vector3(10, 10, 0), true);

            map.MousePosition(new Vector3(5, -5, 0), true);
            // The check after 3000 ticks is exact: the very target position and zero speed.
            for (int i = 0; i < 3000; i++) map.Tick(1);

            Assert.True(map.shipl.pos == new Vector3(5, -5, 0));
            Assert.Equal(0, map.shipl.speed.Length());
        }

        [Fact]
        public void AModelFileGivesJointPositionsThroughTurnedParentsAndSpinTurnsAJoint()
        {
            string dir = Path.Combine(Path.GetTempPath(), "vel-test");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "arm.vel"),
                "joint -1 1 0 0\njoint 0 2 0 0\ntri 1 0 0 0 1 0 0 0 1 0\nspin 0 0 0 1.5707963\n");

            DirXModel arm = new DirXModel(device, 1);
            arm.from3DFile(device, dir + "\\", "arm.vel", 2.0f, -2, true);
            arm.RotateJoint(0, new Vector3(0, 0, 1.5707963f), true);
            // Joint 1's offset (4, 0, 0), turned 90 degrees about Z by joint 0, becomes (0, 4, 0),
            // plus joint 0's offset (2, 0, 0) gives (2, 4, 0). Scale doubles offsets but not spin.
            Vector3 end = arm.JointPosVector(1);
            Assert.Equal(2, end.X, 4);
            Assert.Equal(4, end.Y, 4);

            // One second at pi/2 a second makes joint 0's rotation pi: (4, 0, 0) turns to (-4, 0,
            // 0), so the end is (-2, 0, 0).
            arm.Tick(1000);
            end = arm.JointPosVector(1);
            Assert.Equal(-2, end.X, 4);
            Assert.Equal(0, end.Y, 4);
        }
    }
}
