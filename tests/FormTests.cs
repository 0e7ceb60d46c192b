/*
 * Drives GameForm through its public handlers, with no messages pumped, to check how keys and
 * clicks pass between the map and the tactical view.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Xunit;

namespace TacticalView.Tests
{
    public class FormTests
    {
        [Fact]
        public void TOpensTheTacticalViewAndEscapeReturnsToTheMap()
        {
            Game.Device();
            using (GameForm form = new GameForm())
            {
                form.GameKeyDown(null, new KeyEventArgs(Keys.T));
                Assert.NotNull(form.tscene);

                // Escape goes to the tactical scene, and the form lets go of it only on the next
                // tick.
                form.GameKeyDown(null, new KeyEventArgs(Keys.Escape));
                form.GameTick(null, EventArgs.Empty);
                Assert.Null(form.tscene);
            }
        }

        [Fact]
        public void AClickReachesTheMapAsTheWorldPointTheCameraShowsThere()
        {
            Game.Device();
            using (GameForm form = new GameForm())
            {
                // WorldToScreen reads the view and projection that a tick sets, so one tick comes
                // first.
                form.GameTick(null, EventArgs.Empty);
                Vector3 star = form.WorldToScreen(new Vector3(11, 10, 0));

                form.GameMouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(star.X), (int)Math.Round(star.Y), 0));
                Assert.Equal(1, form.map.sys_in);
            }
        }
    }
}
