/*
 * A modal form that shows live video from Capture in a picture box sized to the chosen resolution,
 * with Take and Cancel buttons. Take grabs a frame into unmanaged memory at m_ip, copies it into a
 * Bitmap, raises OnPictureTaken and closes the form. Cancel raises OnPictureCancelled and closes
 * the form. Closing disposes the Capture object and frees m_ip, and Dispose frees m_ip again if it
 * is still held.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Torrador.CustomClient.UI;

namespace Torrador.CustomClient.Drivers
{
  /// <summary>
  /// Summary description for frmDirectShowCapture.
  /// </summary>
  public class frmDirectShowCapture : Form
  {
    #region Constants

    private const int MARGIN_X = 10;
    private const int MARGIN_Y = 10;

    #endregion

    bool _testMode;

    private Capture _cam;
    /// <summary>
    /// Holds the buffer returned by _cam.Click, released with Marshal.FreeCoTaskMem; IntPtr.Zero
    /// means no buffer is held.
    /// </summary>
    private IntPtr m_ip = IntPtr.Zero;

    private IContainer components;
    private PictureBox pictureBox1;
    private Button cmdTakePicture;
    private Button cmdCancel;



    public event PictureTakenHandler OnPictureTaken;

    public event PictureCancelledHandler OnPictureCancelled;

    public frmDirectShowCapture(int driverIndex, Size resolution, short videoBitsPerPixel, bool testMode)
    {
      InitializeComponent();

      this.Text = Strings.TITLE_PHOTO;
      cmdTakePicture.Text = Strings.PHOTO_TAKE;
      cmdCancel.Text = Strings.PHOTO_CANCEL;

      _testMode = testMode;

      if (testMode)
      {
        //hide the take picture button when in test mode
        cmdTakePicture.Visible = false;
      }

      // Adds 10-pixel margins on each side, plus 5 pixels of width and 80 of height for the border
      // and buttons: 320x240 gives 345x340.
      this.Size = new Size(MARGIN_X * 2 + resolution.Width + 5, MARGIN_Y * 2 + resolution.Height + 80);

      pictureBox1.Location = new Point(MARGIN_X, MARGIN_Y);
      pictureBox1.Size = resolution;
      pictureBox1.Visible = true;

      _cam = new Capture(driverIndex, resolution.Width, resolution.Height, videoBitsPerPixel, pictureBox1);

      // With no control box, the form closes only through its buttons; Esc also triggers Cancel
      // because it is the CancelButton.
      this.ControlBox = false;
    }

    private void cmdTakePicture_Click(object sender, EventArgs e)
    {
      Cursor.Current = Cursors.WaitCursor;
      // Any earlier frame buffer is freed before Click returns a new one, so only one is ever
      // held.
      if (m_ip != IntPtr.Zero)
      {
        Marshal.FreeCoTaskMem(m_ip);
        m_ip = IntPtr.Zero;
      }
      m_ip = _cam.Click();
      // This Bitmap is a copy of the frame at m_ip, which Close frees.
      Bitmap b = Drivers.Capture.ToBitmap(m_ip, _cam.Width, _cam.Height, _cam.Stride);
      // Rotating 180 degrees and then flipping horizontally together mirror the frame top to
      // bottom.
      b.RotateFlip(RotateFlipType.Rotate180FlipX);
      pictureBox1.Image = b;
      Cursor.Current = Cursors.Default;

      if (OnPictureTaken != null)
      {
        // The handler receives the same Bitmap that pictureBox1 is showing, while the form is
        // still open.
        this.OnPictureTaken(this, b);
      }

      Close();
    }


    private void cmdCancel_Click(object sender, EventArgs e)
    {
      if (OnPictureCancelled != null)
      {
        this.OnPictureCancelled(this);
      }
      Close();
    }

    /// <summary>
    /// Runs after either button calls Close, so the camera is released on both paths.
    /// </summary>
    private void frmDirectShowCapture_FormClosed(object sender, FormClosedEventArgs e)
    {
      //clear up the directshow object
      if (_cam != null)
      {
        _cam.Dispose();
        _cam = null;
      }

      //there may still be an image allocated kill it to be safe
      if (m_ip != IntPtr.Zero)
      {
        Marshal.FreeCoTaskMem(m_ip);
        m_ip = IntPtr.Zero;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
      // Covers a form that is disposed without FormClosed having freed the buffer.
      if (m_ip != IntPtr.Zero)
      {
        Marshal.FreeCoTaskMem(m_ip);
        m_ip = IntPtr.Zero;
      }
    }

    /// <summary>
    /// The constructor later overwrites the form size, title, and the picture box location and size
    /// set here.
    /// </summary>
    private void InitializeComponent()
    {
      this.pictureBox1 = new PictureBox();
      this.cmdTakePicture = new Button();
      this.cmdCancel = new Button();
      ((ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      //
      // pictureBox1
      //
      this.pictureBox1.BorderStyle = BorderStyle.FixedSingle;
      this.pictureBox1.Cursor = Cursors.SizeAll;
      this.pictureBox1.Location = new Point(54, 66);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new Size(180, 147);
      this.pictureBox1.TabIndex = 1;
      this.pictureBox1.TabStop = false;
      //
      // cmdTakePicture
      //
      this.cmdTakePicture.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.cmdTakePicture.Location = new Point(174, 239);
      this.cmdTakePicture.Name = "cmdTakePicture";
      this.cmdTakePicture.Size = new Size(75, 50);
      this.cmdTakePicture.TabIndex = 2;
      this.cmdTakePicture.Text = "&Take";
      this.cmdTakePicture.UseVisualStyleBackColor = true;
      this.cmdTakePicture.Click += new EventHandler(this.cmdTakePicture_Click);
      //
      // cmdCancel
      //
      this.cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.cmdCancel.DialogResult = DialogResult.Cancel;
      this.cmdCancel.Location = new Point(255, 239);
      this.cmdCancel.Name = "cmdCancel";
      this.cmdCancel.Size = new Size(75, 50);
      this.cmdCancel.TabIndex = 3;
      this.cmdCancel.Text = "&Cancel";
      this.cmdCancel.UseVisualStyleBackColor = true;
      this.cmdCancel.Click += new EventHandler(this.cmdCancel_Click);
      //
      // frmDirectShowCapture
      //
      this.AcceptButton = this.cmdTakePicture;
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.cmdCancel;
      this.ClientSize = new Size(339, 296);
      this.Controls.Add(this.cmdCancel);
      this.Controls.Add(this.cmdTakePicture);
      this.Controls.Add(this.pictureBox1);
      this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "frmDirectShowCapture";
      this.StartPosition = FormStartPosition.CenterScreen;
      this.Text = "Take Picture - Custom Client";
      this.TopMost = true;
      this.FormClosed += new FormClosedEventHandler(this.frmDirectShowCapture_FormClosed);
      ((ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
    }
  }
}
