/*
 * A till drawer with no connection of its own: it opens by printing the receipt printer's drawer
 * code through the device named by ParentDeviceId, and its test does the same.
 */
using System;
using System.IO.Ports;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.CustomClient.UI;

namespace Torrador.CustomClient.Drivers
{
	public class DriverDaisyChainedTillDrawer : DaisyChainedTillDrawer, IDriver, IDriverTestable
	{
		public void DeviceInitialize()
		{
		}

		public void DeviceTerminate()
		{
		}

		public void DeviceTest()
		{
			this.OpenDrawer();
		}

		public override void OpenDrawer()
		{
			int receiptPrinterId = ParentDeviceId;
			// The parent must be a ReceiptPrinter; a device of any other type fails this cast with
			// InvalidCastException.
			ReceiptPrinter receiptPrinter = (ReceiptPrinter)this.DeviceCollection.GetDeviceById(receiptPrinterId);

			receiptPrinter.PrintText(receiptPrinter.TillDrawerCodeAscii);
		}

		#region IDriver Members

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_TILLDRAWER_DAISYCHAINED;
		}

		public override string GetDeviceDetails()
		{
			// The "%1" placeholder in the localized text is replaced by the parent printer's id.
			return Strings.DETAILS_TILLDRAWER_DAISYCHAINED.Replace("%1", this.ParentDeviceId.ToString());
		}

		#endregion
	}
}
