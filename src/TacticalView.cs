/*
 * Builds, updates and draws a tactical scene made of a player ship, a list of space objects, a
 * background model, a menu rectangle and a blue line grid, plus a horizontal status bar. The
 * TScene constructor makes the grid buffer, ship, objects, background and display in that order.
 * The caller then calls Tick to advance the scene and Draw to render it, and forwards key and
 * mouse input that changes ship thrust, fires at a point or sets exit_tmode. StatusBar keeps its
 * lines in a vertex buffer that Assign rebuilds and Draw renders.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DirXObjects;

namespace TacticalView
{

    public class StatusBar {

        /// <summary>
        /// Owned by this bar; each Assign disposes the previous buffer before making a new one.
        /// </summary>
        public VertexBuffer bars = null;
        public int bar_width = 25, thickness = 3;

        public StatusBar(Device device, Vector3 pos, int val, int max){
            Assign(device, pos, val, max);
        }

        public void Assign(Device device, Vector3 pos, int val, int max){

            // Each of the thickness rows takes four vertices: a green segment for the filled part
            // and a black segment for the rest.
            CustomVertex.TransformedColored[] verts = new CustomVertex.TransformedColored[thickness*4];
            if(bars!=null)
                bars.Dispose();
            bars = new VertexBuffer(typeof(CustomVertex.TransformedColored),
                thickness*4, device, Usage.Dynamic | Usage.WriteOnly,
                CustomVertex.TransformedColored.Format, Pool.Default);

            Color c;
            float x1 = pos.X - bar_width;
            float x2, x3 = pos.X + bar_width;
            float y = pos.Y;

            // Fill end point, scaled by val/max: with pos.X 100 the bar runs from 75 to 125, and
            // val 30 of max 60 puts x2 at 100.
            x2 = x1 + ((float)val / max) * (x3 - x1);

            c = Color.Green;

            // Each row sits one pixel lower, so the bar is thickness pixels tall.
            for(int i = 0; i < thickness; i++){

                verts[0+i*4].Position = new Vector4( x1, y + i, 0.5f, 1.0f);
                verts[0+i*4].Color = c.ToArgb();
                verts[1+i*4].Position = new Vector4( x2, y + i, 0.5f, 1.0f);
                verts[1+i*4].Color = c.ToArgb();
                
                verts[2+i*4].Position = new Vector4( x2, y + i, 0.5f, 1.0f);
                verts[2+i*4].Color = Color.Black.ToArgb();
                verts[3+i*4].Position = new Vector4( x3, y + i, 0.5f, 1.0f);
                verts[3+i*4].Color = Color.Black.ToArgb();
            }

            bars.SetData( verts, 0, LockFlags.None);

        }

        public void Draw(Device device){
            device.VertexFormat = CustomVertex.TransformedColored.Format;

            device.SetStreamSource( 0, bars, 0);
            // Two lines per row, one green and one black, so there are thickness * 2 primitives.
            device.DrawPrimitives( PrimitiveType.LineList, 0, thickness * 2);
        }

    }

    public class TScene {

        public PlayerShip ps;
        public DirXModel background;
        public DirXDisplay tdisp;
        public bool grid_on = true;

        /// <summary>
        /// The ship gets this same list in InitTScene, so any change to it is seen by both.
        /// </summary>
        public List<SpaceObject> so = new List<SpaceObject>();

        public Random ra1 = new Random();

        public bool exit_tmode = false;

        int grid_w = 100, grid_h = 100;
        float grid_step = 50.0f;
        VertexBuffer grid_VB = null;

        public TScene(Device device){

            InitGrid(device);

            ps = new PlayerShip(device);

            InitTScene(device);

            background = new DirXModel( device, 3);
            background.from3DFile( device, @"sosu\", @"models\space\background01.vel", 1.0f, -2, true);

            tdisp = new DirXDisplay();

            tdisp.dr.Add( new DisplayRectangle( device, 5, 5, 50, 40, 0.4f, @"sosu\textures\generic\menu.bmp") );

        }

        public void InitTScene(Device device){

            // Adds 15 objects built with random values below 100000, then one built with 0, for 16
            // in all.
            for( int i = 0; i < 15; i++)
                so.Add( new SpaceObject( device, 0, ps, ra1.Next(100000) ));

            so.Add( new SpaceObject( device, 0, ps, 0 ));

            ps.so = so;

        }

        /// <summary>
        /// The ship moves before the objects in each step.
        /// </summary>
        public void Tick( int step ){

            ps.Tick( step );

            for( int i = 0; i < so.Count; i++)
                so[i].Tick( step );

        }

        /// <summary>
        /// Each press moves a thrust value by one unit, so holding a key that repeats keeps adding.
        /// </summary>
        public void KeyPressed(KeyEventArgs e){

            if(e.KeyCode == Keys.W){
                ps.smc.fthrust++;
            }
            if(e.KeyCode == Keys.S){
                ps.smc.fthrust--;
            }

            if(e.KeyCode == Keys.D){
                ps.smc.rthrust++;
            }
            if(e.KeyCode == Keys.A){
                ps.smc.rthrust--;
            }

            if( e.KeyCode == Keys.Escape){
                exit_tmode = true;
            }

        }

        /// <summary>
        /// A click outside the menu corner fires the ship's battery at pos.
        /// </summary>
        public void MouseDown(Vector3 pos, Vector2 screen_pos){

            bool go = true;

            // This region matches the menu rectangle from corner 5,5 to 50,40; a click there
            // leaves the view instead of firing.
            if( screen_pos.X < 50 && screen_pos.Y < 40){
                exit_tmode = true;
                go = false;
            }

            if(go){
                ps.FireBattery( pos );
            }

        }

        public void Draw( Device device){
            
            // Background first and grid last, so the grid is drawn over the scene.
            background.Draw( -1 );

            ps.Draw();
            
            for( int i = 0; i < so.Count; i++)
                so[i].Draw( device );

            DrawGrid( device );

        }

        public void DrawGrid( Device device){

            if(grid_on){

                // Resets the world transform so the grid isn't placed with whatever transform the
                // last drawn object left; the zero translation keeps it at identity.
                device.Transform.World = Matrix.Identity;
                device.Transform.World *= Matrix.Translation( new Vector3( 0, 0, 0));
                device.VertexFormat = CustomVertex.PositionColored.Format;
                device.SetStreamSource( 0, grid_VB, 0);
                // 101 vertical plus 101 horizontal lines, 202 in all.
                device.DrawPrimitives( PrimitiveType.LineList, 0, grid_w + grid_h + 2);
       
            }

        }

        public void InitGrid(Device device){

            // One line for each of the 101 positions on either axis: 100 + 100 + 2 = 202 lines,
            // using 404 vertices.
            int grid_num = grid_w + grid_h + 2;
            float grid_z = 5.0f;

            grid_VB = new VertexBuffer(typeof(CustomVertex.PositionColored), grid_num * 2, device, Usage.Dynamic | Usage.WriteOnly,
                CustomVertex.PositionColored.Format, Pool.Default);

            CustomVertex.PositionColored[] verts = new CustomVertex.PositionColored[grid_num*2];

            for( int i = 0; i <= grid_w; i++){
                // Vertical lines sit at x from -2500 to 2500 in steps of 50 and run from y -2500
                // to 2500, at depth 5.
                verts[i*2].Position = new Vector3( (i*grid_step) - ((grid_step*grid_w)/2), -(grid_h*grid_step)/2, grid_z);
                verts[i*2].Color = Color.Blue.ToArgb();
                verts[i*2+1].Position = new Vector3( i*grid_step - ((grid_step*grid_w)/2), grid_h*grid_step/2, grid_z);
                verts[i*2+1].Color = Color.Blue.ToArgb();
            }

            for( int i = 0; i <= grid_h; i++){
                // Horizontal lines start after the (grid_w + 1) * 2 = 202 vertices of the vertical
                // ones.
                verts[i*2+(grid_w+1)*2].Position = new Vector3( -(grid_w*grid_step)/2, (i*grid_step)-((grid_step*grid_h)/2), grid_z);
                verts[i*2+(grid_w+1)*2].Color = Color.Blue.ToArgb();
                verts[i*2+1+(grid_w+1)*2].Position = new Vector3( grid_w*grid_step/2, (i*grid_step)-((grid_step*grid_h)/2), grid_z);
                verts[i*2+1+(grid_w+1)*2].Color = Color.Blue.ToArgb();
            }

            
            grid_VB.SetData(verts, 0, LockFlags.None);

        }

    }

}
