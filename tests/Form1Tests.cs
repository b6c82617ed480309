/*
 * Tests Form1 by writing a puzzle straight into its private fields and then calling its mouse,
 * click and timer handlers directly, checking the byte records, progress bar, drawn pixels and
 * clipboard. Each cell has a two-byte record: the tile number, then a flag byte whose low two bits
 * the tests treat as the turn, bit 2 as fixing the tile and high nibble as a code digit. The
 * arrays handed to the form are the ones it edits, so assertions read them back directly. Every
 * test creates f, directly or through Puzzle, before any reflection helper reads it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace GalleTor.Tests
{
    /// <summary>
    /// Drives Form1 through its own handlers, reached by reflection. Mono cannot read property
    /// 0x1234, so Puzzle sets a puzzle up the way buttonLoadUser_Click does once it has read it.
    /// </summary>
    [TestFixture]
    public class Form1Tests
    {
        /// <summary>
        /// Form under test; each test assigns a new one and Close disposes it afterwards.
        /// </summary>
        private Form1 f;

        [TearDown]
        public void Close()
        {
            if (f!=null) f.Dispose();
        }

        /// <summary>
        /// Reads a private instance field of f by name; a name Form1 lacks makes GetField return
        /// null and the call throw NullReferenceException.
        /// </summary>
        private object Field(string name)
        {
            return typeof(Form1).GetField(name, BindingFlags.NonPublic|BindingFlags.Instance).GetValue(f);
        }
        private void Set(string name, object value)
        {
            typeof(Form1).GetField(name, BindingFlags.NonPublic|BindingFlags.Instance).SetValue(f,value);
        }
        /// <summary>
        /// Invokes a private instance method with args as its parameters; the tests pass null as
        /// every handler's sender.
        /// </summary>
        private void Call(string name, params object[] args)
        {
            typeof(Form1).GetMethod(name, BindingFlags.NonPublic|BindingFlags.Instance).Invoke(f,args);
        }

        /// <summary>
        /// Gives each tile its own red channel, 20+4*tile, so a pixel shows which tile it came
        /// from; tile 47, the largest used, gets 208, still within 255.
        /// </summary>
        private static Color Colour(int tile)
        {
            return Color.FromArgb(20+4*tile,80,160);
        }
        /// <summary>
        /// Identity records with no flags, except that the last two tiles are swapped, so that
        /// the puzzle is not solved.
        /// </summary>
        private static byte[] Records(int tiles)
        {
            byte[] load=new byte[tiles*2];
            for (int i=0; i<load.Length; i+=2) load[i]=(byte)(i/2);
            // For 12 tiles the records end 11,0 then 10,0: cell 10 holds tile 11 and cell 11 holds
            // tile 10.
            load[load.Length-4]=(byte)(tiles-1);
            load[load.Length-2]=(byte)(tiles-2);
            return load;
        }
        /// <summary>
        /// Draws a 400x300 picture, one colour a cell and a white marker in the top-left corner
        /// of cell 0, loads it with the records in load and begins play (state 4). Returns pCur.
        /// </summary>
        private byte[] Puzzle(byte[] load, int mx, int my, int grid)
        {
            f=new Form1();
            f.Show();
            Bitmap im=new Bitmap(400,300);
            // 400/4 and 300/3 both give 100, and 400/8 and 300/6 both give 50, so source cells are
            // square in every grid used here.
            int w=400/mx, h=300/my;
            using (Graphics g=Graphics.FromImage(im))
            {
                for (int t=0; t<mx*my; t++)
                    using (Brush b=new SolidBrush(Colour(t)))
                        g.FillRectangle(b,(t%mx)*w,(t/mx)*h,w,h);
                // The marker fills the top-left third of cell 0, so its position on screen shows
                // where that tile went and which way it faces.
                g.FillRectangle(Brushes.White,0,0,w/3,h/3);
            }
            // Each cell starts with its own tile and the load flags with the low two bits cleared,
            // so 0x53 becomes 0x50; this array becomes pCur, so the form's edits appear in the
            // returned array.
            byte[] cur=new byte[load.Length];
            for (int i=0; i<cur.Length; i+=2)
            {
                cur[i]=(byte)(i/2);
                cur[i+1]=(byte)(load[i+1] & 252);
            }
            Set("pLoad",load); Set("imL",im); Set("xs",400); Set("ys",300);
            Set("mx",mx); Set("my",my); Set("grid",grid); Set("pCur",cur); Set("fileExist",true);
            Call("resizeImage");
            Call("makePuzzle",true);
            Call("timer2_Tick",null,EventArgs.Empty);
            return cur;
        }
        /// <summary>
        /// Pixel centre of a cell in pictureBox1, using rx for both width and height; with mx 4,
        /// cell 5 is column 1, row 1, giving (1.5rx, 1.5rx).
        /// </summary>
        private Point Centre(int cell)
        {
            int rx=(int)Field("rx"), mx=(int)Field("mx");
            return new Point((cell%mx)*rx+rx/2,(cell/mx)*rx+rx/2);
        }
        /// <summary>
        /// Sends only a press and a release with no move events between, so a drag is judged from
        /// the two points alone.
        /// </summary>
        private void Mouse(MouseButtons button, Point down, Point up)
        {
            Call("pictureBox1_MouseDown",null,new MouseEventArgs(button,1,down.X,down.Y,0));
            Call("pictureBox1_MouseUp",null,new MouseEventArgs(button,1,up.X,up.Y,0));
        }
        /// <summary>
        /// Reads the drawn board from pictureBox1's background image rather than from the screen.
        /// </summary>
        private Color Shown(int x, int y)
        {
            return ((Bitmap)((PictureBox)Field("pictureBox1")).BackgroundImage).GetPixel(x,y);
        }

        [Test]
        public void StartShowsUserPanelWithSaveGreyed()
        {
            f=new Form1();
            f.Show();
            Assert.IsFalse(((Button)Field("buttonSaveUser")).Enabled);
            Assert.IsTrue(((PictureBox)Field("pictureBox2")).Visible);
            Assert.IsFalse(((GroupBox)Field("groupBoxMaster")).Visible);
        }

        [Test]
        public void LeftDragSwapsWholeRecords()
        {
            byte[] load=Records(12);
            load[1]=0x52;
            byte[] cur=Puzzle(load,4,3,1);
            // Cell 0 holds tile 0 with flags 0x52, which pCur starts as 0x50; dragging onto cell 5
            // swaps both bytes of the two records in each array, so 0x52 travels with tile 0 into
            // cell 5 of pLoad.
            Mouse(MouseButtons.Left,Centre(0),Centre(5));
            Assert.AreEqual(new byte[] {5,0,1,0,2,0,3,0,4,0,0,0x50}, Slice(cur));
            Assert.AreEqual(new byte[] {5,0,1,0,2,0,3,0,4,0,0,0x52}, Slice(load));
        }
        /// <summary>
        /// Copies the first six records, cells 0 to 5.
        /// </summary>
        private static byte[] Slice(byte[] a)
        {
            byte[] s=new byte[12];
            Array.Copy(a,s,12);
            return s;
        }

        [Test]
        public void RightClickTurnsTileKeepingDigits()
        {
            // 8x6: here a MouseUp that took the right click for a drag would swap records.
            byte[] load=Records(48);
            load[1]=0x53;
            byte[] cur=Puzzle(load,8,6,2);
            byte[] expected=(byte[])cur.Clone();
            // The turn bits step by one modulo four in each array: 0x50 becomes 0x51 in pCur while
            // 0x53 wraps to 0x50 in pLoad, and the high nibble 5 stays.
            expected[1]=0x51;
            Mouse(MouseButtons.Right,Centre(0),Centre(1));
            Assert.AreEqual(expected, cur);
            Assert.AreEqual(0x50, load[1]);
        }

        [Test]
        public void FixedTileAndReleaseOutsideGridChangeNothing()
        {
            byte[] load=Records(12);
            // Flag byte 4 goes on cell 2, holding tile 2; drags to and from it, a right click on
            // it, and releases at column 4 or row 3, just past the 4x3 grid's columns 0 to 3 and
            // rows 0 to 2, must leave both arrays unchanged.
            load[5]=4;
            byte[] cur=Puzzle(load,4,3,1);
            byte[] before=(byte[])load.Clone(), curBefore=(byte[])cur.Clone();
            int rx=(int)Field("rx");
            Mouse(MouseButtons.Left,Centre(0),Centre(2));
            Mouse(MouseButtons.Left,Centre(2),Centre(0));
            Mouse(MouseButtons.Right,Centre(2),Centre(2));
            Mouse(MouseButtons.Left,Centre(0),new Point(rx*4+rx/2,rx/2));
            Mouse(MouseButtons.Left,Centre(0),new Point(rx/2,rx*3+rx/2));
            Assert.AreEqual(before, load);
            Assert.AreEqual(curBefore, cur);
        }

        [Test]
        public void ProgressCountsPlacedUnturnedTilesAndSolveEndsPlay()
        {
            byte[] load=Records(12);
            Puzzle(load,4,3,1);
            ProgressBar bar=(ProgressBar)Field("progressBar1");
            Button save=(Button)Field("buttonSaveUser");
            Assert.IsTrue(save.Enabled);
            // The bar is read after dragging cell 0 onto itself, which moves nothing; 10 of 12
            // tiles in place gives 83, that is 83.3 truncated.
            Mouse(MouseButtons.Left,Centre(0),Centre(0));
            Assert.AreEqual(83, bar.Value);
            // A turned tile no longer counts as placed: 9 of 12 gives 75.
            Mouse(MouseButtons.Right,Centre(0),Centre(0));
            Assert.AreEqual(75, bar.Value);
            // Three more quarter turns return tile 0 to its start, and swapping cells 10 and 11
            // places the last two tiles, solving the puzzle.
            for (int t=0; t<3; t++) Mouse(MouseButtons.Right,Centre(0),Centre(0));
            Mouse(MouseButtons.Left,Centre(10),Centre(11));
            Assert.AreEqual(100, bar.Value);
            Assert.AreEqual(0, (int)Field("state"));
            Assert.IsTrue(((Timer)Field("timer1")).Enabled);
            Assert.IsFalse(save.Enabled);
        }

        [Test]
        public void RevealDrawsCodeThenClickCopiesIt()
        {
            byte[] load=Records(12);
            load[1]=0x30; load[5]=0x50; load[21]=0x10;
            Puzzle(load,4,3,1);
            Timer timer1=(Timer)Field("timer1");
            // The clipboard is seeded so the click made before solving can be seen to copy
            // nothing.
            Clipboard.SetText("none");
            Call("pictureBox2_Click",null,EventArgs.Empty);
            Assert.AreEqual("none", Clipboard.GetText());
            Mouse(MouseButtons.Left,Centre(10),Centre(11));
            for (int t=0; t<12; t++) Call("timer1_Tick",null,EventArgs.Empty);
            Assert.IsTrue(timer1.Enabled);
            Call("timer1_Tick",null,EventArgs.Empty);
            Assert.IsFalse(timer1.Enabled);
            Assert.IsTrue(((ToolTip)Field("toolTip1")).Active);
            Bitmap banner=(Bitmap)Field("banner");
            bool red=false;
            for (int x=0; x<banner.Width; x++)
                for (int y=0; y<banner.Height; y++)
                    red|=banner.GetPixel(x,y).ToArgb()==Color.Red.ToArgb();
            Assert.IsTrue(red);
            Call("pictureBox2_Click",null,EventArgs.Empty);
            // 3*4^0 + 5*4^2 + 1*4^11 (tile 11 sits in cell 10)
            Assert.AreEqual("4194387", Clipboard.GetText());
        }

        [Test]
        public void CodeCountsOnlyTilesBelowTwelve()
        {
            byte[] load=Records(48);
            // Digits 2 on tile 1, 7 on tile 12 and 1 on record 47, which holds tile 46 after the
            // swap in Records; only tile 1 is below twelve, so password is 2*4^1 = 8.
            load[3]=0x20; load[25]=0x70; load[95]=0x10;
            Puzzle(load,8,6,2);
            Assert.AreEqual(8, (int)Field("password"));
        }

        [Test]
        public void PuzzleDrawsTilesFromTheirSourceWithTheirTurn()
        {
            Puzzle(Records(12),4,3,1);
            int rx=(int)Field("rx");
            // After swapping cells 0 and 1 each shows the other's colour, and the marker appears
            // at the top-left of cell 1; an rx/8 offset lies inside the marker, which spans a
            // third of a cell.
            Mouse(MouseButtons.Left,Centre(0),Centre(1));
            Assert.AreEqual(Colour(1).ToArgb(), Shown(rx/2,rx/2).ToArgb());
            Assert.AreEqual(Colour(0).ToArgb(), Shown(rx+rx/2,rx/2).ToArgb());
            Assert.AreEqual(Color.White.ToArgb(), Shown(rx+rx/8,rx/8).ToArgb());
            // The right click moves the marker from top-left to bottom-left, a quarter turn
            // counterclockwise.
            Mouse(MouseButtons.Right,Centre(1),Centre(1));
            Assert.AreEqual(Colour(0).ToArgb(), Shown(rx+rx/8,rx/8).ToArgb());
            Assert.AreEqual(Color.White.ToArgb(), Shown(rx+rx/8,rx-rx/8).ToArgb());
        }

        [Test]
        public void ResizeKeepsTilesSquareAndRedraws()
        {
            Puzzle(Records(12),4,3,1);
            int before=(int)Field("rx");
            // Shrinking the form must shrink rx and refit pictureBox1 to four by three square
            // tiles, with a background image of the same size.
            f.Size=new Size(f.Width-301,f.Height-200);
            int rx=(int)Field("rx");
            PictureBox box=(PictureBox)Field("pictureBox1");
            Assert.Less(rx, before);
            Assert.AreEqual(new Size(rx*4,rx*3), box.Size);
            Assert.AreEqual(box.Size, box.BackgroundImage.Size);
            // Cell 5, column 1 and row 1, must still show tile 5's colour after the redraw.
            Assert.AreEqual(Colour(5).ToArgb(), Shown(rx+rx/2,rx+rx/2).ToArgb());
        }
    }
}
