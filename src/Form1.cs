/*
 * Runs a tile-swapping picture puzzle. A loaded image carries a byte array in image property
 * 0x1234 that lists a tile index and a flag byte for each grid cell, and the array's length picks
 * a 4x3, 8x6 or 16x12 grid. Loading copies that array into pLoad, builds an identity layout in
 * pCur, and resizeImage scales the picture into imRgb; makePuzzle then copies tiles from imRgb
 * into imoRgb following pCur, and showArray puts the result on screen. Drags swap tiles and right
 * clicks turn them, changing pCur and, once timer2 has set state 4, pLoad in step, after which
 * checkAssy measures how many cells are home. When all are, timer1 flashes each tile and then
 * writes the number derived from pLoad into the banner, where a click copies it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace GalleTor
{
    public class Form1 : Form
    {
        private PictureBox pictureBox1;
        private GroupBox groupBoxMaster;
        private Button buttonSave;
        private Button buttonLoad;
        private OpenFileDialog openFileDialog1;
        private Label label1;
        private Button buttonGrid;
        private Button buttonEdit;
        private Button buttonMix;
        private GroupBox groupBoxUser;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonSaveUser;
        private Button buttonLoadUser;
        private SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Full-size copy of the loaded picture; resizeImage scales it into imRgb, and
        /// buttonSaveUser_Click reads it at its own size.
        /// </summary>
        private Bitmap imL;
        private ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer2;
        private Label label3;
        private NumericUpDown numericUpDown1;
        private PictureBox pictureBox2;
        /// <summary>
        /// Property items read from the loaded file; the save path reuses the first of them to
        /// carry pLoad.
        /// </summary>
        private PropertyItem[] propItems;
        /// <summary>
        /// Size of the source picture in pixels; resizeImage scales from it.
        /// </summary>
        private int xs=800;
        private int ys=600;
        /// <summary>
        /// Grid columns (mx) and rows (my), set from the length of the loaded array.
        /// </summary>
        private int mx=4;
        private int my=3;
        private string FileName;
        private string WorkDir;
        private string fileExt;
        /// <summary>
        /// Length of imRgb and imoRgb: four bytes per pixel of the sx by sy picture.
        /// </summary>
        private int bytes;
        /// <summary>
        /// Bytes per pixel row of the work arrays, sx*4; the tile copies use it as the row step.
        /// </summary>
        private int strL;
        /// <summary>
        /// Byte offset into pCur of the next tile timer1_Tick flashes; it advances by 2.
        /// </summary>
        private int ptr;
        private byte[] imRgb;
        /// <summary>
        /// Pixels after makePuzzle has placed and turned the tiles; this is what is shown or saved.
        /// </summary>
        private byte[] imoRgb;
        /// <summary>
        /// Two bytes per grid cell in row order: the source tile drawn there, then a flag whose low
        /// two bits count quarter turns; any value of 4 or more in the low three bits blocks moving
        /// and turning.
        /// </summary>
        private byte[] pCur;
        /// <summary>
        /// Same layout as pCur, read from the file; a cell is home when its tile byte equals its
        /// own cell number and its turn bits are zero.
        /// </summary>
        private byte[] pLoad;
        /// <summary>
        /// Displayed picture size in pixels; after resizeImage, sx is mx*rx and sy is my*rx.
        /// </summary>
        private int sx,sy;
        private int grid;
        /// <summary>
        /// Side of one square tile in pixels.
        /// </summary>
        private int rx;
        /// <summary>
        /// n1 holds the pCur offset of the cell pressed in pictureBox1_MouseDown for the swap in
        /// MouseUp, but makePuzzle also overwrites n1 and n2 as scratch.
        /// </summary>
        private int n1,n2,password;
        /// <summary>
        /// 0 while input is ignored and 4 once timer2 has fired after a load; at 4, swaps and turns
        /// are mirrored into pLoad and scored. A value of 2 makes a press toggle a cell's flag.
        /// </summary>
        private int state;
        /// <summary>
        /// True only after a puzzle array has been loaded; it guards redraws and refilling imRgb.
        /// </summary>
        private bool fileExist;
        /// <summary>
        /// Set by a right-click turn so that the following MouseUp does not also swap.
        /// </summary>
        private bool rotated;
        private bool processed;
        private ToolTip toolTip1;
        /// <summary>
        /// 123 by 30 bitmap shown in pictureBox2; gr draws into it, and the control is invalidated
        /// to show the change.
        /// </summary>
        private Bitmap banner;
        private Graphics gr;
        private int digit;
        private int banHeight;
        private System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
        private LinkLabel linkLabel1;
        private ToolTip toolTip2;
        private IContainer components;

        /// <summary>
        /// Shows only the user panel by hiding the master group and moving the user group to the
        /// top. It creates the banner and its persistent Graphics, and sizes the work arrays before
        /// any file exists, so imRgb stays empty until a load.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            sx=pictureBox1.Width;
            sy=pictureBox1.Height;
            xs=sx;
            ys=sy;
            mx=4; my=3;
            n1=n2=0;
            groupBoxMaster.Visible=false;
            groupBoxUser.Location=new Point(0,0);
            pictureBox2.Visible=true;
            // The LinkData string given here is what linkLabel1_LinkClicked opens.
            linkLabel1.Links.Add(0,0,"http://mosaic-gallery.example/mosaic.html");
            stateButtons(0);
            banner=new Bitmap(123,30);
            gr=Graphics.FromImage(banner);
            gr.Clear(SystemColors.ButtonShadow);
            pictureBox2.Height=banner.Height;
            pictureBox2.Width=banner.Width;
            pictureBox2.Image=banner;
            banHeight=banner.Height;
            resizeImage();
            toolTip1.SetToolTip(pictureBox2,"Click here to copy password to clipboard");
            toolTip2.SetToolTip(linkLabel1,"http://mosaic-gallery.example/mosaic.html");
        }
        /// <summary>
        /// Scales imf to the target size and copies width*height*4 raw bytes into imArray. This
        /// matches the layout because the scaled bitmap is 32 bits per pixel with no row padding,
        /// and imArray must be at least that long. Sizes of 1 or less leave imArray unchanged.
        /// </summary>
        private void bitmapToArray(Bitmap imf, int targetWidth, int targetHeight, byte[] imArray)
        {
            if (targetHeight>1 & targetWidth>1)
                {
                    Bitmap bmp = new Bitmap(imf, targetWidth, targetHeight);
                    Rectangle bmpRect = new Rectangle(0, 0, bmp.Width, bmp.Height);
                    int bytes=bmp.Width*bmp.Height*4;
                    BitmapData bmpData = bmp.LockBits(bmpRect, ImageLockMode.ReadOnly, bmp.PixelFormat);
                    IntPtr ptr = bmpData.Scan0;								// Get the address of the first line.

						// Copy RGB values to the array.

                    Marshal.Copy(ptr, imArray, 0, bytes);
                    bmp.Dispose();
                }
        }
        /// <summary>
        /// The bytes go into a fresh 32-bit bitmap, and a copy of it becomes the background so the
        /// first can be disposed. The old background is disposed only after it has been replaced.
        /// </summary>
        private void showArray(byte[] iRgb)
        {
            if (sx>1 & sy>1)
                {
                    Bitmap bmpB= new Bitmap(sx, sy);
                    Rectangle rect = new Rectangle(0, 0, bmpB.Width, bmpB.Height);
                        BitmapData bmpData = bmpB.LockBits(rect, ImageLockMode.WriteOnly, bmpB.PixelFormat);
                        // Get the address of the first line.
                        IntPtr ptr = bmpData.Scan0;
                        // copy RGB values
                        Marshal.Copy(iRgb, 0, ptr, bytes);
                        bmpB.UnlockBits(bmpData);
                    Bitmap bmpBg=new Bitmap(bmpB,sx,sy);
                    Image bmpOld=pictureBox1.BackgroundImage;
                    pictureBox1.BackgroundImage=bmpBg;
                    if (bmpOld!=null) bmpOld.Dispose();
                    bmpB.Dispose();
                }
        }
        /// <summary>
        /// Fits the picture into the form minus 150 pixels of width and 52 of height, using the
        /// larger shrink ratio. Then it trims the width to a multiple of mx and sets the height to
        /// my tiles, so tiles are square. Example: 1600x1200 into 1000x700 gives ratio 1.714, width
        /// 934 and height 700; 934 trims to 932, rx is 233 and sy is 699. Returns false when no
        /// room is left.
        /// </summary>
        private bool resizeImage()
        {
            bool result=false;
            int EDGE=52;
            sx=this.Width-150;
            sy=this.Height-EDGE;
            if (sx>1 & sy>1)
                {
                    double x=Convert.ToDouble(xs)/Convert.ToDouble(sx);
                    double y=Convert.ToDouble(ys)/Convert.ToDouble(sy);
                    if (x<y) x=y;
                    else y=x;
                    sx=Convert.ToInt16(Convert.ToDouble(xs)/x+0.5);
                    sy=Convert.ToInt16(Convert.ToDouble(ys)/y);
                    sx=sx/mx;
                    sx=sx*mx;
                    rx=sx/mx;
                    sy=rx*my;
                    // Centres the picture right of the 110-pixel control column and vertically in
                    // the form; the banner and link follow the form's bottom edge.
                    int sl=110+(this.Width-111-sx)/2;
                    int st=(3+(this.Height-EDGE-sy)/2);
                    bytes=sx*sy*4;
                    strL=sx*4;
                    imRgb=new byte[bytes];
                    imoRgb=new byte[bytes];
                    if (fileExist)
                        bitmapToArray(imL,sx,sy,imRgb);
                    pictureBox1.Width=sx;
                    pictureBox1.Height=sy;
                    pictureBox1.Location=new Point(sl,st);
                    pictureBox2.Location=new Point(3,this.Height-85);
                    linkLabel1.Location=new Point(5,this.Height-142);
                    result=true;
                }
            return result;
        }
        /// <summary>
        /// Redraws only with a loaded file, since makePuzzle reads pCur, which exists only after a
        /// load.
        /// </summary>
        private void Form1_SizeChanged(object sender, EventArgs e)
				{
                    if (resizeImage())
                        if (fileExist)
                        makePuzzle(true);
        }
        /// <summary>
        /// Builds imoRgb from imRgb by placing, at each grid cell, the tile named in pCur with its
        /// rotation. It also rebuilds the password from pLoad on every call. The processed flag
        /// makes a nested call return without doing anything.
        /// </summary>
        private void makePuzzle(bool show)
        {
            int i,j,k;
            int p;
            int j2,k2,j1,k1;
            int n10,n20;
            int d,src,targ;
            int bal;
            i=0;password=0;
            if (!processed)
                {
                // imoRgb is zeroed first, so a cell whose flag has 5 to 7 in its low bits, or
                // whose tile index lies outside the grid, keeps zero bytes apart from grid lines.
                processed=true;
                // 2-nd image
                System.Array.Clear(imoRgb,0,bytes);
                // mix image
                for (j=0; j<my; j++)
                    for (k=0; k<mx; k++)
                        {
                        // i walks pCur two bytes per cell, so cell (row j, column k) uses bytes
                        // 2*(j*mx+k) and the one after it.
                        n1=pCur[i];
                        n2=pCur[i+1];
                        if (pLoad!=null)
                            {
                            n10=pLoad[i];
                            n20=pLoad[i+1];
                            // Only tiles whose index is below 12 add digits. Each adds its high
                            // nibble times 4^index; for example, index 2 with nibble 5 adds
                            // 5*16=80. The password depends only on pLoad, not on where the tiles
                            // sit on screen.
                            if (n10<12)
                                password=password+((n20&240)/16)*(int)Math.Pow(2,2*n10);
                            }
                        // The source tile's column d and row p follow from its index; tile 6 on a
                        // 4-wide grid is column 2, row 1. Only the low three flag bits choose the
                        // drawing.
                        d=n1%mx;
                        p=n1/mx;
                        n2=n2&7;
                        if (d<mx & p<my)
                            {
                            // With k1 as row and j1 as column of the target tile: cases 0 and 4
                            // copy straight, 1 reads (j1, rx-1-k1) for a quarter turn
                            // counterclockwise, 2 reads (rx-1-k1, rx-1-j1) for a half turn, and 3
                            // reads (rx-1-j1, k1) for a quarter turn clockwise. Alpha is set to
                            // 255.
                            switch(n2) // rotate
                                {
                                case 0:
                                case 4: for (k1=0; k1<rx; k1++)
                                      for (j1=0; j1<rx; j1++)
                                        {
                                        // targ...
                                        targ=((j*rx+k1)*strL)+((k*rx+j1)*4);
                                        // source
                                        src=((p*rx+k1)*strL)+((d*rx+j1)*4);
                                        // Keeps every 4-byte write inside both arrays.
                                        if (targ<bytes-3 & src<bytes-3)
                                        {
                                        imoRgb[targ]=imRgb[src];
                                        imoRgb[targ+1]=imRgb[src+1];
                                        imoRgb[targ+2]=imRgb[src+2];
                                        imoRgb[targ+3]=255;
                                        }
                                        }
                                        break;
                                case 1: for (k1=0; k1<rx; k1++)
                                      for (j1=0; j1<rx; j1++)
                                        {
                                        targ=((j*rx+k1)*strL)+((k*rx+j1)*4);
                                        src=((p*rx+j1)*strL)+((d*rx+rx-1-k1)*4);
                                        if (targ<bytes-3 & src<bytes-3)
                                        {
                                        imoRgb[targ]=imRgb[src];
                                        imoRgb[targ+1]=imRgb[src+1];
                                        imoRgb[targ+2]=imRgb[src+2];
                                        imoRgb[targ+3]=255;
                                        }
                                        }
                                        break;
                                case 2: for (k1=0; k1<rx; k1++)
                                      for (j1=0; j1<rx; j1++)
                                        {
                                        targ=((j*rx+k1)*strL)+((k*rx+j1)*4);
                                        src=((p*rx+rx-1-k1)*strL)+((d*rx+rx-1-j1)*4);
                                        if (targ<bytes-3 & src<bytes-3)
                                        {
                                        imoRgb[targ]=imRgb[src];
                                        imoRgb[targ+1]=imRgb[src+1];
                                        imoRgb[targ+2]=imRgb[src+2];
                                        imoRgb[targ+3]=255;
                                        }
                                        }
                                        break;
                                case 3: for (k1=0; k1<rx; k1++)
                                      for (j1=0; j1<rx; j1++)
                                        {
                                        targ=((j*rx+k1)*strL)+((k*rx+j1)*4);
                                        src=((p*rx+rx-1-j1)*strL)+((d*rx+k1)*4);
                                        if (targ<bytes-3 & src<bytes-3)
                                        {
                                        imoRgb[targ]=imRgb[src];
                                        imoRgb[targ+1]=imRgb[src+1];
                                        imoRgb[targ+2]=imRgb[src+2];
                                        imoRgb[targ+3]=255;
                                        }
                                        }
                                        break;
                                }
                            // grid is set to 0 while saving, so lines never reach the file. A cell
                            // flagged 4 gets a border on all four sides in the third byte only,
                            // red in the BGRA order; other cells get black lines on their top and
                            // left edges.
                            if (grid > 0)
                                {
                                for (k2=0; k2<rx; k2++)
                                    for (j2=0; j2<rx; j2++)
                                        {
                                        bal=((j*rx+k2)*strL)+((k*rx+j2)*4);
                                        if (bal<bytes-3)
                                            {
                                            if (n2==4)
                                                {
                                                if (j2==0|j2==rx-1|k2==0|k2==rx-1){
                                                imoRgb[bal]=0;imoRgb[bal+1]=0;imoRgb[bal+2]=255;
                                                }
                                                }
                                            else
                                                {
                                                if (j2==0|k2==0)
                                                {
                                                imoRgb[bal]=0;imoRgb[bal+1]=0;imoRgb[bal+2]=0;
                                                }
                                                }
                                            }
                                        }
                                }
                            }
                        i=i+2;
                        }
                // With show false, the result stays in imoRgb for the save path.
                if (show) showArray(imoRgb);
                processed=false;
                }
        }
        /// <summary>
        /// Maps the press to a cell by dividing by the tile side; the cell stays in the grid
        /// because pictureBox1 is exactly mx by my tiles. The cell's pCur offset goes into n1 for
        /// MouseUp.
        /// </summary>
        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            if (fileExist)
                {
                int ii=e.X/rx;
                int jj=e.Y/rx;
                n1=(jj*mx+ii)*2;
                if (state==2) {
                // Sets the whole flag byte to 4 if it was 0 and otherwise to 0, dropping any turn
                // and high nibble.
                if (pCur[n1+1]==0) pCur[n1+1]=4;
                else pCur[n1+1]=0;
                makePuzzle(true);
                }
                else if (e.Button==System.Windows.Forms.MouseButtons.Right && state>0 && (pCur[n1+1] & 7)<4)
                    {
                    // Keeps bits 3 to 7 and steps the low two bits modulo 4: 0x53 becomes 0x50,
                    // then 0x51. pLoad steps too only in state 4, so the offset between their turn
                    // counts set at load is kept.
                    pCur[n1+1]=(byte)((pCur[n1+1] & 248) | ((pCur[n1+1]+1) & 3));
                    if (state>3)     // state==4
                        {
                            pLoad[n1+1]=(byte)((pLoad[n1+1] & 248) | ((pLoad[n1+1]+1) & 3));
                            
                        }
                    // Stops the following MouseUp from swapping; makePuzzle has already
                    // overwritten n1 by now.
                    rotated=true;
                    makePuzzle(true);
                    }
                checkAssy();
                }
        }
        /// <summary>
        /// A drag can end outside pictureBox1, hence the bounds test. C# division truncates toward
        /// zero, though, so a release less than one tile left of or above the box still maps to
        /// column or row 0. Releasing on the pressed cell swaps it with itself.
        /// </summary>
        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            byte tb1,tb2;
            if (state>2 & !rotated)
                {
                int ii=e.X/rx;
                int jj=e.Y/rx;
                n2=(jj*mx+ii)*2;
                if (ii>=0 && jj>=0 && ii<mx && jj<my && (pCur[n1+1] & 7)<4 & (pCur[n2+1] & 7)<4 )
                    {
                    tb1=pCur[n1]; // swap pCur
                    tb2=pCur[n1+1];
                    pCur[n1]=pCur[n2];
                    pCur[n1+1]=pCur[n2+1];
                    pCur[n2]=tb1;
                    pCur[n2+1]=tb2;
                    // pLoad entries travel with the tiles, so pLoad keeps saying which original
                    // tile sits in each cell.
                    if (state>3)     // state=4
                        {
                            tb1=pLoad[n1]; // swap pLoad
                            tb2=pLoad[n1+1];
                            pLoad[n1]=pLoad[n2];
                            pLoad[n1+1]=pLoad[n2+1];
                            pLoad[n2]=tb1;
                            pLoad[n2+1]=tb2;
                        }
                    makePuzzle(true);
                    }
                }
            // rotated is cleared last so the next press starts fresh.
            checkAssy();
            rotated=false;
        }
        /// <summary>
        /// Each home cell adds 2, so the total can be compared with the array length. Example: 9 of
        /// 12 cells home gives n=18 and 18*100/24 = 75 percent.
        /// </summary>
        private void checkAssy()
        {
            if (state>3)     // state=4
                { 
                progressBar1.Visible=true;
                int i; int n=0;
                for (i=0; i<pLoad.Length; i+=2)
                    {
                        if ((pLoad[i]==i/2) && ((pLoad[i+1] & 3)==0)) 
                            n=n+2;
                    }
                progressBar1.Value=n*100/(pLoad.Length);
                // A full score ends play: state 0 stops input and disables saving, and timer1
                // starts flashing from the first cell.
                if (n==pLoad.Length)
                            {
                                stateButtons(0);
                                state=0;
                                ptr=0;
                                timer1.Enabled=true;
                            }
                }
            else {
                progressBar1.Visible=false;
                }
        }
        private void buttonLoad_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Only state 4 enables saving; every other value disables it.
        /// </summary>
        private void stateButtons(int st)
        {
            buttonSaveUser.Enabled=(st==4);
        }
        private void buttonGrid_Click(object sender, EventArgs e)
        {
        }
        private void buttonEdit_Click(object sender, EventArgs e)
        {
                stateButtons(2);
        }
        private void buttonMix_Click(object sender, EventArgs e)
        {
        }
        private void buttonSave_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Resets to a non-interactive state before the dialog, so a cancelled dialog leaves the
        /// puzzle frozen, and resizes no longer redraw it.
        /// </summary>
        private void buttonLoadUser_Click(object sender, EventArgs e)
        {
            fileExist=false;
            stateButtons(0);
            state=0;
            grid=0;
            openFileDialog1.FileName="";
            openFileDialog1.InitialDirectory=WorkDir;
            if (openFileDialog1.ShowDialog()==DialogResult.OK)
                {
                FileName=openFileDialog1.FileName;
                WorkDir=Path.GetDirectoryName(FileName);
                Bitmap bmpFile=new Bitmap(FileName);
				FileName=Path.GetFileName(FileName);
				propItems=bmpFile.PropertyItems;
                // Disables the banner copy and press effects until the new puzzle is solved.
                toolTip1.Active=false;
				int len=propItems.Length;
				if (len>0)
					{
					int ipt=0;
					while (ipt<len)
						{
						// Only a file carrying this property id is accepted; a file with no
						// properties falls to the format error below.
						if (propItems[ipt].Id==0x1234) // "super-property"
							break;
						ipt++;
						}
					if (ipt==len)
                        {
                        MessageBox.Show("It is not PhotoMosaic file!");
                        bmpFile.Dispose();
                        return;
                        }
					// we have some PhotoMosaic
                    timer1.Enabled=false;
                    pLoad=propItems[ipt].Value;
					len=pLoad.Length;
					// imL is a copy, so bmpFile can be disposed at the end while imL stays usable.
					imL=new Bitmap(bmpFile);
                    xs=imL.Width;
                    ys=imL.Height;
					// Two bytes per cell: 24 gives 4x3, 96 gives 8x6 and 384 gives 16x12; any
					// other length is rejected.
					switch(len)
						{
						case 24: // 4x3
							mx=4;
							my=3;
                            grid=1;
							break;
						case 96: // 8x6
							mx=8;my=6;
                            grid=2;
							break;
						case 384: // 16x12
							mx=16;my=12;
                            grid=3;
							break;
						default:
							MessageBox.Show("Bad file format!");
							bmpFile.Dispose();
							return;
						}
					// pCur starts as the identity layout with turns cleared, because the saved
					// pixels already show the arrangement; only pLoad says where tiles belong.
					pCur=new byte[mx*my*2];
					for (ipt=0; ipt<pCur.Length; ipt=ipt+2)
						{
						pCur[ipt]=(byte)(ipt/2);
						pCur[ipt+1]=(byte)(pLoad[ipt+1] & 252); // last bits=0
						}
                    fileExist=true;
					if (resizeImage())
					    {
							makePuzzle(true);	
							// Input stays off until timer2's first tick sets state 4.
							timer2.Enabled=true;
				        } 
			       }
		        else 
			         MessageBox.Show("Bad file format!");
				bmpFile.Dispose();
                }
        }
        /// <summary>
        /// Highlights tiles one at a time, one per tick, by briefly setting the flag to 4 and then
        /// restoring it. After the last tile, it draws the password in the banner and enables
        /// copying.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
                byte tb0;
                if (ptr<pCur.Length)
                    {
                    tb0=pCur[ptr+1];
                    // The temporary flag 4 draws this tile unturned with a full border; the
                    // password is unaffected because makePuzzle takes it from pLoad.
                    pCur[ptr+1]=4;
                    makePuzzle(true);
                    pCur[ptr+1]=tb0;
                    ptr=ptr+2;
                    }
                else
                    {
                    makePuzzle(true);
                    // The last redraw drops the border. Activating toolTip1 is what lets the
                    // banner handlers copy and animate the number.
                    gr.Clear(SystemColors.ButtonHighlight);
                    Font myFont = new Font("courier", 16, FontStyle.Bold);
                    gr.DrawString(Convert.ToString(password),myFont,Brushes.Red,0,0);
                    Application.DoEvents();
                    pictureBox2.Invalidate();
                    timer1.Enabled=false;
                    progressBar1.Visible=false;
                    toolTip1.Active=true;
                    }
        }
        /// <summary>
        /// Rebuilds the work arrays at full picture size, lays tiles out by pCur and writes them
        /// over a 32-bit copy of imL. The 24-bit clone is saved as JPEG, whatever extension was
        /// chosen, with pLoad under property 0x1234; a reload then shows this arrangement with pCur
        /// at identity.
        /// </summary>
        private void buttonSaveUser_Click(object sender, EventArgs e)
        {
            saveFileDialog1.InitialDirectory=WorkDir;
            saveFileDialog1.FileName=FileName;
            if (saveFileDialog1.ShowDialog()==DialogResult.OK)
                {
                    string fileName=saveFileDialog1.FileName;
                    sx=xs;
                    sy=ys;
                    rx=sx/mx;
                    bytes=sx*sy*4;
                    strL=sx*4;
                    imRgb=new byte[bytes];
                    imoRgb=new byte[bytes];
 					bitmapToArray(imL,sx,sy,imRgb);
                    // grid is restored after the off-screen pass so later redraws draw lines
                    // again.
                    int gridShown=grid;
                    grid=0;
					makePuzzle(false);
                    grid=gridShown;
                    Rectangle rect = new Rectangle(0, 0, sx, sy);
                    Bitmap bmpB= new Bitmap(imL);
					BitmapData bmpData = bmpB.LockBits(rect, ImageLockMode.WriteOnly, bmpB.PixelFormat);
					IntPtr ptr = bmpData.Scan0;							// Get the address of the first line.
					Marshal.Copy(imoRgb, 0, ptr, bytes);
					bmpB.UnlockBits(bmpData);
					Bitmap bmpBg=bmpB.Clone(rect,PixelFormat.Format24bppRgb);
                    // save imoRgb with hidden data
                    // PhotoMosaic id
                    propItems[0].Id=0x1234;
                    // number of bytes in array value
                    propItems[0].Type=1;
                    // copy pCur of pLoad
                    propItems[0].Value=pLoad;
                    // pCur and pLoad share the length mx*my*2.
                    propItems[0].Len=pCur.Length;
                    // save hide data
                    bmpBg.SetPropertyItem(propItems[0]);
                    bmpBg.Save(fileName,ImageFormat.Jpeg);
					bmpBg.Dispose();
					bmpB.Dispose();
					// Returns the arrays to display size; the screen keeps its old image until the
					// next redraw.
					resizeImage();
                }
        }

        /// <summary>
        /// One-shot: enables play and saving after the delay started by a load, then stops itself.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            stateButtons(4);
            state=4;
            timer2.Enabled=false;
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Link.LinkData.ToString());
        }

        /// <summary>
        /// Copies only after the solve sequence has activated toolTip1.
        /// </summary>
        private void pictureBox2_Click(object sender, EventArgs e)
        {
            if (toolTip1.Active) Clipboard.SetText(Convert.ToString(password));
        }

        /// <summary>
        /// Draws a pressed look with dark top and left edges and text shifted 2 pixels at size 15;
        /// MouseUp restores the flat drawing.
        /// </summary>
        private void pictureBox2_MouseDown(object sender, MouseEventArgs e)
        {
            if (toolTip1.Active)
                {
                gr.Clear(SystemColors.ButtonHighlight);
                Pen myPen = new Pen(SystemColors.ControlDark, 2.5f);
                int x=pictureBox2.Width;
                int y=pictureBox2.Height;
                gr.DrawLine(myPen, 1,1,x,1);
                gr.DrawLine(myPen, 0,0,0,y);
                Font myFont = new Font("courier", 15, FontStyle.Bold);
                gr.DrawString(Convert.ToString(password),myFont,Brushes.Red,2,2);
                myPen.Dispose();
                myFont.Dispose();
                Application.DoEvents();
                pictureBox2.Invalidate();
                }
        }

        private void pictureBox2_MouseUp(object sender, MouseEventArgs e)
        {
            if (toolTip1.Active)
                {
                gr.Clear(SystemColors.ButtonHighlight);
                Font myFont = new Font("courier", 16, FontStyle.Bold);
                gr.DrawString(Convert.ToString(password),myFont,Brushes.Red,0,0);
                myFont.Dispose();
                Application.DoEvents();
                pictureBox2.Invalidate();
                }
        }

    /// <summary>
    /// The designer container owns the timers and tool tips, so disposing it releases them.
    /// </summary>
    protected override void Dispose(bool disposing) {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// timer2's 1000 ms interval sets the delay before play, timer1 keeps the default interval
        /// for its per-tile ticks, and toolTip1 starts inactive, so the banner does nothing until a
        /// solve.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBoxMaster = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.buttonGrid = new System.Windows.Forms.Button();
            this.buttonEdit = new System.Windows.Forms.Button();
            this.buttonMix = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonLoad = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.groupBoxUser = new System.Windows.Forms.GroupBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonSaveUser = new System.Windows.Forms.Button();
            this.buttonLoadUser = new System.Windows.Forms.Button();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.toolTip2 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBoxMaster.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.groupBoxUser.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(138, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(1004, 742);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            // 
            // groupBoxMaster
            // 
            this.groupBoxMaster.Controls.Add(this.label3);
            this.groupBoxMaster.Controls.Add(this.numericUpDown1);
            this.groupBoxMaster.Controls.Add(this.buttonGrid);
            this.groupBoxMaster.Controls.Add(this.buttonEdit);
            this.groupBoxMaster.Controls.Add(this.buttonMix);
            this.groupBoxMaster.Controls.Add(this.label1);
            this.groupBoxMaster.Controls.Add(this.buttonSave);
            this.groupBoxMaster.Controls.Add(this.buttonLoad);
            this.groupBoxMaster.Location = new System.Drawing.Point(0, 0);
            this.groupBoxMaster.Name = "groupBoxMaster";
            this.groupBoxMaster.Size = new System.Drawing.Size(111, 276);
            this.groupBoxMaster.TabIndex = 1;
            this.groupBoxMaster.TabStop = false;
            this.groupBoxMaster.Text = "Master";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 178);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(69, 17);
            this.label3.TabIndex = 7;
            this.label3.Text = "Password";
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new System.Drawing.Point(11, 195);
            this.numericUpDown1.Maximum = new decimal(new int[] {
            9999999,
            0,
            0,
            0});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(88, 22);
            this.numericUpDown1.TabIndex = 6;
            this.numericUpDown1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // buttonGrid
            // 
            this.buttonGrid.Location = new System.Drawing.Point(11, 62);
            this.buttonGrid.Name = "buttonGrid";
            this.buttonGrid.Size = new System.Drawing.Size(88, 26);
            this.buttonGrid.TabIndex = 5;
            this.buttonGrid.Text = "Grid";
            this.buttonGrid.UseVisualStyleBackColor = true;
            this.buttonGrid.Click += new System.EventHandler(this.buttonGrid_Click);
            // 
            // buttonEdit
            // 
            this.buttonEdit.Location = new System.Drawing.Point(11, 103);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Size = new System.Drawing.Size(88, 26);
            this.buttonEdit.TabIndex = 4;
            this.buttonEdit.Text = "Edit";
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
            // 
            // buttonMix
            // 
            this.buttonMix.Location = new System.Drawing.Point(11, 144);
            this.buttonMix.Name = "buttonMix";
            this.buttonMix.Size = new System.Drawing.Size(88, 26);
            this.buttonMix.TabIndex = 3;
            this.buttonMix.Text = "Mix";
            this.buttonMix.UseVisualStyleBackColor = true;
            this.buttonMix.Click += new System.EventHandler(this.buttonMix_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 661);
            this.label1.MinimumSize = new System.Drawing.Size(46, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 17);
            this.label1.TabIndex = 2;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(11, 236);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(88, 26);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "Save File";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonLoad
            // 
            this.buttonLoad.Location = new System.Drawing.Point(12, 21);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new System.Drawing.Size(88, 26);
            this.buttonLoad.TabIndex = 0;
            this.buttonLoad.Text = "Load File";
            this.buttonLoad.UseVisualStyleBackColor = true;
            this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Filter = "jpeg, png|*.jpg;*.png";
            // 
            // groupBoxUser
            // 
            this.groupBoxUser.Controls.Add(this.progressBar1);
            this.groupBoxUser.Controls.Add(this.label2);
            this.groupBoxUser.Controls.Add(this.buttonSaveUser);
            this.groupBoxUser.Controls.Add(this.buttonLoadUser);
            this.groupBoxUser.Location = new System.Drawing.Point(0, 282);
            this.groupBoxUser.Name = "groupBoxUser";
            this.groupBoxUser.Size = new System.Drawing.Size(111, 200);
            this.groupBoxUser.TabIndex = 2;
            this.groupBoxUser.TabStop = false;
            this.groupBoxUser.Text = "User";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(15, 118);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(85, 23);
            this.progressBar1.Step = 1;
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 3;
            this.progressBar1.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(5, 661);
            this.label2.MinimumSize = new System.Drawing.Size(46, 17);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(46, 17);
            this.label2.TabIndex = 2;
            // 
            // buttonSaveUser
            // 
            this.buttonSaveUser.Location = new System.Drawing.Point(12, 65);
            this.buttonSaveUser.Name = "buttonSaveUser";
            this.buttonSaveUser.Size = new System.Drawing.Size(88, 26);
            this.buttonSaveUser.TabIndex = 1;
            this.buttonSaveUser.Text = "Save File";
            this.buttonSaveUser.UseVisualStyleBackColor = true;
            this.buttonSaveUser.Click += new System.EventHandler(this.buttonSaveUser_Click);
            // 
            // buttonLoadUser
            // 
            this.buttonLoadUser.Location = new System.Drawing.Point(12, 21);
            this.buttonLoadUser.Name = "buttonLoadUser";
            this.buttonLoadUser.Size = new System.Drawing.Size(88, 26);
            this.buttonLoadUser.TabIndex = 0;
            this.buttonLoadUser.Text = "Load File";
            this.buttonLoadUser.UseVisualStyleBackColor = true;
            this.buttonLoadUser.Click += new System.EventHandler(this.buttonLoadUser_Click);
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "jpeg|*.jpg|png|*.png";
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 1000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.SystemColors.Control;
            this.pictureBox2.Location = new System.Drawing.Point(3, 712);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(129, 32);
            this.pictureBox2.TabIndex = 4;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Visible = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            this.pictureBox2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox2_MouseDown);
            this.pictureBox2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox2_MouseUp);
            // 
            // toolTip1
            // 
            this.toolTip1.Active = false;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.linkLabel1.Location = new System.Drawing.Point(3, 660);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(108, 40);
            this.linkLabel1.TabIndex = 5;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Click to more\r\n mosaic\r\n";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1149, 750);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.groupBoxUser);
            this.Controls.Add(this.groupBoxMaster);
            this.Controls.Add(this.pictureBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "3D Mosaic 1.0.8";
            this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBoxMaster.ResumeLayout(false);
            this.groupBoxMaster.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.groupBoxUser.ResumeLayout(false);
            this.groupBoxUser.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
