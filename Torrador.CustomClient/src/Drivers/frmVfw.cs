/*
 * Shows a live capture window. An AVICapture control streams frames at the given resolution and
 * frame rate, and each frame callback copies either the whole frame or the part under a draggable
 * viewfinder box into pictureBox1. Take copies that box image and raises OnPictureTaken; Cancel
 * raises OnPictureCancelled, and the owning driver closes the form in response to either. Pause
 * stops and restarts streaming. The window size and the box position are computed from the
 * resolution passed to the constructor.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Torrador.CustomClient.UI;


namespace Torrador.CustomClient.Drivers
{
	/// <summary>
	/// Summary description for frmVfw.
	/// </summary>
	public class frmVfw : System.Windows.Forms.Form
	{
        #region Events Declaration 

        public event PictureTakenHandler OnPictureTaken;
        public event PictureCancelledHandler OnPictureCancelled;
        /// <summary>
        /// Offset of the capture control from the client area's top-left corner, also used to size
        /// the window.
        /// </summary>
        private const int MARGIN_X = 10; // Top left buffer width
        private const int MARGIN_Y = 10; // Top left buffer height
        /// <summary>
        /// When false, the box stays hidden and just holds the latest full frame for Take.
        /// </summary>
        private bool _displayViewFinder = true;
        /// <summary>
        /// True between mouse down and mouse up on the box. While true, frames are not drawn into
        /// the box.
        /// </summary>
        private bool _dragging = false;
        /// <summary>
        /// Where the mouse grabbed the box, so the box moves without jumping under the cursor.
        /// </summary>
        private Point _mouseOffset;
        private bool _testMode = false;

        #endregion

        #region Controls

        private System.ComponentModel.IContainer components = null;
        private AVICapture aviCapture1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button cmdTakePicture;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdPause;

        #endregion

        /// <summary>
        /// Layout is set only after InitializeComponent has created the controls. Streaming starts
        /// last, after the frame handler is attached, so the first frame is handled.
        /// </summary>
        public frmVfw(int driverIndex, int frameRate, Size resolution, Size viewfindersize, bool displayviewfinder, bool testMode)
		{
			InitializeComponent();

			_displayViewFinder = displayviewfinder;
			
			this.Text               = Strings.TITLE_PHOTO;			
			this.cmdPause.Text      = Strings.PHOTO_PAUSE;
			this.cmdTakePicture.Text= Strings.PHOTO_TAKE;
			this.cmdCancel.Text     = Strings.PHOTO_CANCEL;

            _testMode = testMode;
            if (testMode)
            {
                cmdTakePicture.Visible = false;
            }

			// Adds the margins on both sides plus room for the buttons. For example, 320x240 gives
			// a 345x340 window.
			this.Size = new System.Drawing.Size(MARGIN_X*2+resolution.Width+5, 
                MARGIN_Y*2+resolution.Height+80);
			
			if (_displayViewFinder)
			{
				// Centres the viewfinder over the capture area. For example, a 320x240 resolution
				// with a 160x120 viewfinder puts the box at (90,70).
				this.pictureBox1.Location = new System.Drawing.Point(
					(resolution.Width-viewfindersize.Width)/2+MARGIN_X,
					(resolution.Height-viewfindersize.Height)/2+MARGIN_Y);
				this.pictureBox1.Size = viewfindersize;
			}
			else
			{
				this.pictureBox1.Location = new System.Drawing.Point(MARGIN_X, MARGIN_Y);
				this.pictureBox1.Size = resolution;
				this.pictureBox1.Visible = false;
			}

			this.aviCapture1.DriverIndex = driverIndex;
			this.aviCapture1.Location = new System.Drawing.Point(MARGIN_X, MARGIN_Y);
			this.aviCapture1.SetVideoFormat(resolution);
            this.aviCapture1.SetFrameRate(frameRate);
			this.aviCapture1.OnFrameReveived += new AVICapture.FrameCallbackEvent(this.FrameCallbackHandler);
			this.aviCapture1.StartStreaming();
			this.ControlBox = false;
		}

        // Important.  The webcam driver will stop if the capture device process is left running.
		~frmVfw()
		{
			this.aviCapture1.StopStreaming();
			this.aviCapture1.Dispose();
		}

		private void FrameCallbackHandler(IntPtr handleCapture, IntPtr videoHeader)
		{
			if (!_displayViewFinder)
			{
				pictureBox1.Image = aviCapture1.GetBitmapFromUnmanagedPtr(videoHeader);
				return;
			}

			if (_dragging)
			{
				// Replace the picture with a blank image while dragging.
				pictureBox1.Image = new Bitmap(10,10);
                return;
			}

            // DrawImage() in non-draggin mode
			Bitmap myBitmap = aviCapture1.GetBitmapFromUnmanagedPtr(videoHeader);
            Bitmap newBitmap = new Bitmap(pictureBox1.Width, pictureBox1.Height);
			// These offsets are negative while the box lies inside the capture area. In the
			// example above, left is -80 and top is -60, so frame pixel (80,60) lands at the box's
			// top-left corner and the rest is clipped.
			int left = aviCapture1.Left - pictureBox1.Left;
			int top = aviCapture1.Top - pictureBox1.Top;
            Graphics offscreen = Graphics.FromImage(newBitmap);
			
			if (myBitmap != null)
			{
				offscreen.DrawImageUnscaledAndClipped(myBitmap, 
					new Rectangle(left,top, aviCapture1.Width, aviCapture1.Height));
				myBitmap.Dispose();
			}
			else
			{
				// A missing frame produces a white box with a red message instead.
				offscreen.Clear(Color.White);
				offscreen.DrawString("Cannot connect to camera", 
					new Font("MS Sans Serif", 8), Brushes.Red, new PointF(0, 0));
			}
			offscreen.Dispose();
			offscreen = null;
			// The old image is disposed only after the box holds the new one, so the box never
			// shows a disposed bitmap.
			Image oldImage = pictureBox1.Image;
			pictureBox1.Image = newBitmap;
			if (oldImage != null) { oldImage.Dispose(); }
		}

        private void cmdTakePicture_Click(object sender, EventArgs e)
        {
            try
            {
                // Takes a copy because the next frame disposes the box's current image. Before any
                // frame arrives, subscribers get null.
                Image bitmapCopy = pictureBox1.Image == null ? null : new Bitmap(pictureBox1.Image);
                if (OnPictureTaken != null) 
                    OnPictureTaken(this, bitmapCopy);
            }
            catch(Exception ex)
            {
                // Errors from the copy or from subscribers are shown in a message box, and the
                // window stays open.
                MessageBox.Show(ex.Message);
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            if (OnPictureCancelled != null)
                OnPictureCancelled(this);
        }

		private void cmdPause_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;

			// Without a viewfinder, pausing hides the live capture control and shows the last
			// stored frame in the box; resuming swaps them back.
			if (aviCapture1.IsStreaming)
			{
				cmdPause.Text = Strings.PHOTO_PLAY;
				aviCapture1.StopStreaming();
				if (!_displayViewFinder) {aviCapture1.Visible = false;}
				if (!_displayViewFinder) {pictureBox1.Visible = true;}
			}
			else
			{
				cmdPause.Text = Strings.PHOTO_PAUSE;
				if (!_displayViewFinder) {aviCapture1.Visible = true;}
				aviCapture1.StartStreaming();
				if (!_displayViewFinder) {pictureBox1.Visible = false;}
			}

			this.Cursor = Cursors.Default;
		}

		private void pictureBox1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			_dragging = true;
			_mouseOffset = new Point(e.X, e.Y);
		}

		private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (_dragging)
			{
				// Moves the box by the mouse's travel from the grab point, then keeps it inside
				// the capture control. For example, with capture at (10,10) sized 320x240 and a
				// 160x120 box, x is held between 10 and 170.
				int x = pictureBox1.Left+e.Location.X - _mouseOffset.X;
				int y = pictureBox1.Top+e.Location.Y - _mouseOffset.Y;

				if (x < aviCapture1.Left) {x = aviCapture1.Left;}
				if (y < aviCapture1.Top) {y = aviCapture1.Top;}

				if (x+pictureBox1.Width>aviCapture1.Left+aviCapture1.Width) {x = (aviCapture1.Left+aviCapture1.Width)-pictureBox1.Width;}
				if (y+pictureBox1.Height>aviCapture1.Top+aviCapture1.Height) {y = (aviCapture1.Top+aviCapture1.Height)-pictureBox1.Height;}

				pictureBox1.Location = new Point(x, y);
			}
		}

		private void pictureBox1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)		
		{
			// Ends the drag, so the next frame draws the area under the box again.
			_dragging = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // Only designer components are released here; the capture control is stopped and
            // disposed in the finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.cmdTakePicture = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdPause = new System.Windows.Forms.Button();
            this.aviCapture1 = new Torrador.CustomClient.Drivers.AVICapture();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.SizeAll;
            this.pictureBox1.Location = new System.Drawing.Point(54, 66);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(180, 147);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
            // 
            // cmdTakePicture
            // 
            this.cmdTakePicture.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdTakePicture.Location = new System.Drawing.Point(174, 239);
            this.cmdTakePicture.Name = "cmdTakePicture";
            this.cmdTakePicture.Size = new System.Drawing.Size(75, 50);
            this.cmdTakePicture.TabIndex = 2;
            this.cmdTakePicture.Text = "&Take";
            this.cmdTakePicture.UseVisualStyleBackColor = true;
            this.cmdTakePicture.Click += new System.EventHandler(this.cmdTakePicture_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(255, 239);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 50);
            this.cmdCancel.TabIndex = 3;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdPause
            // 
            this.cmdPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdPause.Location = new System.Drawing.Point(10, 239);
            this.cmdPause.Name = "cmdPause";
            this.cmdPause.Size = new System.Drawing.Size(75, 50);
            this.cmdPause.TabIndex = 4;
            this.cmdPause.Text = "&Pause";
            this.cmdPause.UseVisualStyleBackColor = true;
            this.cmdPause.Click += new System.EventHandler(this.cmdPause_Click);
            // 
            // aviCapture1
            // 
            this.aviCapture1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.aviCapture1.DriverIndex = 0;
            this.aviCapture1.Location = new System.Drawing.Point(10, 10);
            this.aviCapture1.Name = "aviCapture1";
            this.aviCapture1.Size = new System.Drawing.Size(83, 50);
            this.aviCapture1.TabIndex = 0;
            // 
            // frmVfw
            // 
            this.AcceptButton = this.cmdTakePicture;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(339, 296);
            this.Controls.Add(this.cmdPause);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdTakePicture);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.aviCapture1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmVfw";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Take Picture - Custom Client";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
