/*
 * A small test dialog that collects a barcode and a gate number and reports which of two tests the
 * user chose. Both buttons close the dialog with DialogResult OK, so callers read OpenGateMode to
 * tell them apart, then read Barcode and GateNo.
 */
using System;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers
{
    public partial class frmBarcodeScanTest : Form
    {
        /// <summary>
        /// OpenGateMode starts false until a button sets it.
        /// </summary>
        public frmBarcodeScanTest()
        {
            InitializeComponent();
            OpenGateMode = false;
        }

        public void InitializeMe(string gate)
        {
            txtGateNo.Text = gate;
        }

        public bool OpenGateMode { get; set;}

        public string GateNo
        {
            get { return txtGateNo.Text; }
        }

        public string Barcode
        {
            get { return txtBarcode.Text; }
        }

        private void btnBarcodeTest_Click(object sender, EventArgs e)
        {
            this.OpenGateMode = false;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void btnOpenGateTest_Click(object sender, EventArgs e)
        {
            this.OpenGateMode = true;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }


        /// <summary>
        /// Disables the button rather than hiding it, so it stays visible but cannot be clicked;
        /// HideScanTest does the same for the scan button.
        /// </summary>
        public void HideOpenGateTest()
        {
            btnOpenGateTest.Enabled = false;
        }

        public void HideScanTest()
        {
            btnBarcodeTest.Enabled = false;
        }
    }
}
