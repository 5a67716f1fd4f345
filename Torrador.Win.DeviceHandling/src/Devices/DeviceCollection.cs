/*
 * Keeps one entry per DeviceId and funnels the events of the held devices into events declared on
 * the collection itself. Collection<T> routes both Add and Insert through InsertItem, which tests
 * the incoming device against each capability interface and subscribes the matching private relay
 * methods. A device that implements several interfaces gets every matching set. Each relay raises
 * the collection event of the same kind with the original arguments, so subscribers see every
 * device's activity from one place. DetachHandlers undoes those subscriptions interface by
 * interface when an incoming device displaces one with the same id, and the DeviceCollection
 * back-reference is set on a plain insert and cleared in RemoveItem.
 */
#region Using Directives

using System.Collections.ObjectModel;

#endregion

namespace Torrador.Win.DeviceHandling.Devices
{
	/// <summary>
	/// Holds the attached devices and re-raises each device's events through one set of collection
	/// events, so the application subscribes once rather than per device.
	/// </summary>
	public class DeviceCollection : Collection<Device>
	{
		/// <summary>
		/// Add passes Count as the index, so a new device lands at the end unless Insert chose a
		/// position; the index only matters when no device with the same id is already present.
		/// </summary>
		protected override void InsertItem(int index, Device item)
		{
            // Handlers are attached before the duplicate check, so a device that only replaces an
            // entry still relays its events through this collection.
            if (item is IProvidesBarcodes)
			{
                ((IProvidesBarcodes)item).OnBarcodeReceived += new BarcodeReceivedHandler(Collection_OnBarcodeScan);
                ((IProvidesBarcodes)item).OnBarcodeError    += new BarcodeErrorHandler(Collection_OnBarcodeError);
			}
          
            // Each interface test is independent rather than an else-if chain, so a device that
            // reads both barcodes and smartcards relays both kinds of events.
            if (item is IProvidesSmartcards)
            {
              ((IProvidesSmartcards)item).OnSmartcardReceived += new SmartcardReceivedHandler(Collection_OnSmartcardReceived);
              ((IProvidesSmartcards)item).OnSmartcardError    += new SmartcardErrorHandler(Collection_OnSmartcardError);
            }

            // Photo devices get three subscriptions: received, cancelled and error.
            if (item is IProvidesPhotos)
            {
              ((IProvidesPhotos)item).OnPhotoReceived  += new PhotoReceivedHandler(Collection_OnPhotoReceived);
              ((IProvidesPhotos)item).OnPhotoCancelled += new PhotoCancelledHandler(Collection_OnPhotoCancelled);
              ((IProvidesPhotos)item).OnPhotoError     += new PhotoErrorHandler(Collection_OnPhotoError);
            }


            // Payment devices get ten subscriptions, including progress and custom command
            // callbacks, whose collection events are declared at the end of the class; this list
            // and the one in DetachHandlers must stay in step, or a displaced device keeps
            // relaying.
            if (item is ISupportsPayment)
            {
                ((ISupportsPayment)item).OnPaymentProcessed         += new PaymentProcessedHandler(Collection_OnPaymentProcessed);
                ((ISupportsPayment)item).OnPaymentRefused           += new PaymentRefusedHandler(Collection_OnPaymentRefused);
                ((ISupportsPayment)item).OnPaymentError             += new PaymentErrorHandler(Collection_OnPaymentError);
                ((ISupportsPayment)item).OnPaymentCancelled         += new PaymentCancelledHandler(supportsPayment_OnPaymentCancelled);
                ((ISupportsPayment)item).OnTokenGenerated           += new TokenGeneratedHandler(supportsPayment_OnTokenGenerated);
                ((ISupportsPayment)item).OnTokenGeneratedPartially  += new TokenGeneratedPartiallyHandler(SupportsPayment_OnTokenGeneratedPartially);
                ((ISupportsPayment)item).OnTokenRefused             += new TokenRefusedHandler(supportsPayment_OnTokenRefused);
                ((ISupportsPayment)item).OnPaymentVoidProcessed     += new PaymentVoidProcessedHandler(SupportsPayment_OnPaymentVoidProcessed);
                ((ISupportsPayment)item).OnPaymentProgress          += new PaymentProgressHandler(SupportsPayment_OnPaymentProgress);
                ((ISupportsPayment)item).OnCustomCommandCallBack    += new CustomCommandCallBackHandler(SupportsPayment_OnCustomCommandCallBack);
            }

            // Checked separately from ISupportsPayment, so a device implementing both receives the
            // payment handlers and this save handler.
            if (item is IStoresPaymentData)
            {
              ((IStoresPaymentData)item).OnSavePaymentData += new SavePaymentDataHandler(PrintPreviousCardPayment_OnSavePaymentData);
            }

            // The document scan relays attached here re-raise with the collection as sender.
            if (item is IScansDocument)
            {
                ((IScansDocument)item).OnDocumentScanCancelled  += new DocumentScanCancelledHandler(m_DeviceCollection_OnDocumentScanCancelled);
                ((IScansDocument)item).OnDocumentScanError      += new DocumentScanErrorHandler(m_DeviceCollection_OnDocumentScanError);
                ((IScansDocument)item).OnDocumentScanned        += new DocumentScannedHandler(m_DeviceCollection_OnDocumentScanned);
            }

			// Duplicates are found by DeviceId, so two devices that share an id cannot both be
			// held; the later one takes the earlier one's slot.
			bool bReplaced = false;
			// Check the collection to make sure it hasn't already been added
			for (int i = 0; i < this.Count; i++)
			{
				// Re-adding the very same instance works out: the attach block above adds a second
				// subscription of each relay, DetachHandlers then removes one, and the device is
				// left relaying each event once.
				if (this[i].DeviceId == item.DeviceId)
				{   // if so, replace it
					// The index passed in is ignored when a match is found, and the loop keeps
					// going, so every entry with this id is overwritten.
					DetachHandlers(this[i]);
					// The indexer setter goes through SetItem, not InsertItem, so this assignment
					// does not recurse and Count stays unchanged.
					this[i] = item;
                    bReplaced = true;
				}
			}

            // A replacing device goes through the indexer, which bypasses the DeviceCollection
            // assignment below, so its DeviceCollection is left unset.
            if (bReplaced == false)
            {
              // Set before base.InsertItem, so the device already points at this collection by the
              // time it becomes visible in the list.
              item.DeviceCollection = this;

              // The base call performs the range check on index and shifts later entries up by
              // one.
              base.InsertItem(index, item);
            }

		}

        /// <summary>
        /// Each relay checks for subscribers first, because raising an event that has no handlers
        /// would throw a null reference.
        /// </summary>
        private void SupportsPayment_OnCustomCommandCallBack(object sender, CustomCommandCallBackEventArgs e)
        {
            // Sender is forwarded unchanged, so subscribers can tell which payment device issued
            // the callback.
            if (OnCustomCommandCallBack != null)
                OnCustomCommandCallBack(sender, e);
        }

        /// <summary>
        /// Progress reports come only from ISupportsPayment devices and keep the reporting device
        /// as sender.
        /// </summary>
        void SupportsPayment_OnPaymentProgress(object sender, PaymentProgressEventArgs e)
        {
            if (OnPaymentProgress != null)
                OnPaymentProgress(sender, e);
        }

        /// <summary>
        /// Unsubscribing with a freshly built delegate works because delegates compare equal when
        /// they wrap the same method on the same target, here this collection; removing a handler
        /// that was never added does nothing, so calling this on a device lacking some interfaces
        /// leaves those events untouched.
        /// </summary>
        private void DetachHandlers(Device device)
        {
            // The interface tests here mirror those in InsertItem one for one, so exactly the
            // handlers that were attached are removed.
            if (device is IProvidesBarcodes)
            {
                ((IProvidesBarcodes)device).OnBarcodeReceived -= new BarcodeReceivedHandler(Collection_OnBarcodeScan);
                ((IProvidesBarcodes)device).OnBarcodeError    -= new BarcodeErrorHandler(Collection_OnBarcodeError);
            }

            if (device is IProvidesSmartcards)
            {
                ((IProvidesSmartcards)device).OnSmartcardReceived -= new SmartcardReceivedHandler(Collection_OnSmartcardReceived);
                ((IProvidesSmartcards)device).OnSmartcardError    -= new SmartcardErrorHandler(Collection_OnSmartcardError);
            }

            if (device is IProvidesPhotos)
            {
                ((IProvidesPhotos)device).OnPhotoReceived  -= new PhotoReceivedHandler(Collection_OnPhotoReceived);
                ((IProvidesPhotos)device).OnPhotoCancelled -= new PhotoCancelledHandler(Collection_OnPhotoCancelled);
                ((IProvidesPhotos)device).OnPhotoError     -= new PhotoErrorHandler(Collection_OnPhotoError);
            }

            // All ten payment subscriptions are removed, matching the ten added in InsertItem.
            if (device is ISupportsPayment)
            {
                ((ISupportsPayment)device).OnPaymentProcessed         -= new PaymentProcessedHandler(Collection_OnPaymentProcessed);
                ((ISupportsPayment)device).OnPaymentRefused           -= new PaymentRefusedHandler(Collection_OnPaymentRefused);
                ((ISupportsPayment)device).OnPaymentError             -= new PaymentErrorHandler(Collection_OnPaymentError);
                ((ISupportsPayment)device).OnPaymentCancelled         -= new PaymentCancelledHandler(supportsPayment_OnPaymentCancelled);
                ((ISupportsPayment)device).OnTokenGenerated           -= new TokenGeneratedHandler(supportsPayment_OnTokenGenerated);
                ((ISupportsPayment)device).OnTokenGeneratedPartially  -= new TokenGeneratedPartiallyHandler(SupportsPayment_OnTokenGeneratedPartially);
                ((ISupportsPayment)device).OnTokenRefused             -= new TokenRefusedHandler(supportsPayment_OnTokenRefused);
                ((ISupportsPayment)device).OnPaymentVoidProcessed     -= new PaymentVoidProcessedHandler(SupportsPayment_OnPaymentVoidProcessed);
                ((ISupportsPayment)device).OnPaymentProgress          -= new PaymentProgressHandler(SupportsPayment_OnPaymentProgress);
                ((ISupportsPayment)device).OnCustomCommandCallBack    -= new CustomCommandCallBackHandler(SupportsPayment_OnCustomCommandCallBack);
            }

            // Checked independently of ISupportsPayment, as on attach.
            if (device is IStoresPaymentData)
            {
                ((IStoresPaymentData)device).OnSavePaymentData -= new SavePaymentDataHandler(PrintPreviousCardPayment_OnSavePaymentData);
            }

            // Removes the three document scan relays, matching the attach step.
            if (device is IScansDocument)
            {
                ((IScansDocument)device).OnDocumentScanCancelled  -= new DocumentScanCancelledHandler(m_DeviceCollection_OnDocumentScanCancelled);
                ((IScansDocument)device).OnDocumentScanError      -= new DocumentScanErrorHandler(m_DeviceCollection_OnDocumentScanError);
                ((IScansDocument)device).OnDocumentScanned        -= new DocumentScannedHandler(m_DeviceCollection_OnDocumentScanned);
            }
        }
        
        /// <summary>
        /// Forwards void confirmations from payment devices with the original sender and arguments.
        /// </summary>
        void SupportsPayment_OnPaymentVoidProcessed(object sender, PaymentVoidProcessedEventArgs e)
        {
            if (OnPaymentVoidProcessed != null)
                OnPaymentVoidProcessed(sender, e);
        }

        /// <summary>
        /// Forwards partial token results with the original sender and arguments.
        /// </summary>
        void SupportsPayment_OnTokenGeneratedPartially(object sender, TokenGeneratedPartiallyEventArgs e)
        {
          if (OnTokenGeneratedPartially != null)
            OnTokenGeneratedPartially(sender, e);
        }

        /// <summary>
        /// The back-reference is cleared before removal; handlers attached in InsertItem stay
        /// attached, so a removed device can still raise events through this collection.
        /// </summary>
        protected override void RemoveItem(int index)
		{
			// An out-of-range index throws from the indexer here, before the list or the
			// back-reference changes; Clear goes through ClearItems rather than this method, so it
			// does not reset DeviceCollection.
			this[index].DeviceCollection = null;
			base.RemoveItem(index);
		}

        // Gets a device from the collection by it's device's id. Returns a null if the id is not found.
        public Device GetDeviceById(int deviceId)
        {
            // Linear scan in index order that returns the first device whose id matches; an empty
            // collection falls straight through to null.
            foreach (Device device in this)
            {
                if (device.DeviceId == deviceId)
                    return device;
            }
            // Callers must handle null, since a missing id is not treated as an error.
            return null;
        }

		#region IProvidesBarcodes implementation
        /// <summary>
        /// Barcode events are raised with the scanning device as sender, not the collection.
        /// </summary>
        public event BarcodeReceivedHandler OnBarcodeReceived;
        public event BarcodeErrorHandler	OnBarcodeError;

        /// <summary>
        /// Named for scans but tied to OnBarcodeReceived; it is the handler attached and detached
        /// for that event.
        /// </summary>
        private void Collection_OnBarcodeScan(object sender, BarcodeReceivedEventArgs e)
		{
            if (OnBarcodeReceived != null)
                OnBarcodeReceived(sender, e);
		}

        private void Collection_OnBarcodeError(object sender, BarcodeErrorEventArgs e)
		{
            if (OnBarcodeError != null)
                OnBarcodeError(sender, e);
		}
		#endregion

        #region IProvidesSmartcards implementation
        /// <summary>
        /// Smartcard events keep the originating device as sender.
        /// </summary>
        public event SmartcardReceivedHandler OnSmartcardReceived;
        public event SmartcardErrorHandler    OnSmartcardError;

        private void Collection_OnSmartcardReceived(object sender, SmartcardReceivedEventArgs e)
        {
          if (OnSmartcardReceived != null)
            OnSmartcardReceived(sender, e);
        }

        private void Collection_OnSmartcardError(object sender, SmartcardErrorEventArgs e)
        {
          if (OnSmartcardError != null)
            OnSmartcardError(sender, e);
        }
        #endregion

        #region IProvidesPhotos implementation
        /// <summary>
        /// Photo events keep the originating device as sender; cancellation is reported separately
        /// from errors.
        /// </summary>
        public event PhotoReceivedHandler   OnPhotoReceived;
        public event PhotoErrorHandler      OnPhotoError;
        public event PhotoCancelledHandler  OnPhotoCancelled;

        private void Collection_OnPhotoReceived(object sender, PhotoReceivedEventArgs e)
        {
          if (OnPhotoReceived != null)
            OnPhotoReceived(sender, e);
        }

        private void Collection_OnPhotoError(object sender, PhotoErrorEventArgs e)
        {
          if (OnPhotoError != null)
            OnPhotoError(sender, e);
        }

        private void Collection_OnPhotoCancelled(object sender, PhotoCancelledEventArgs e)
        {
          if (OnPhotoCancelled != null)
            OnPhotoCancelled(sender, e);
        }
        #endregion

        #region ISupportsPayment Implementation
        /// <summary>
        /// Payment outcomes are split into separate events for processed, refused, error and
        /// cancelled, and subscribers attach to whichever they handle.
        /// </summary>
        public event PaymentProcessedHandler  OnPaymentProcessed;
        public event PaymentRefusedHandler    OnPaymentRefused;
        public event PaymentErrorHandler      OnPaymentError;
        public event PaymentCancelledHandler  OnPaymentCancelled;
        /// <summary>
        /// Token results likewise arrive as generated, partially generated or refused.
        /// </summary>
        public event TokenGeneratedHandler    OnTokenGenerated;
        public event TokenRefusedHandler      OnTokenRefused;
        public event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;
        public event PaymentVoidProcessedHandler    OnPaymentVoidProcessed;


        /// <summary>
        /// Forwards completed payments with the original sender and arguments.
        /// </summary>
        private void Collection_OnPaymentProcessed(object sender, PaymentProcessedEventArgs e)
        {
          if (OnPaymentProcessed != null)
            OnPaymentProcessed(sender, e);
        }

        /// <summary>
        /// Forwards refusals with the original sender and arguments.
        /// </summary>
        private void Collection_OnPaymentRefused(object sender, PaymentRefusedEventArgs e)
        {
          if (OnPaymentRefused != null)
            OnPaymentRefused(sender, e);
        }

        private void Collection_OnPaymentError(object sender, PaymentErrorEventArgs e)
        {
          if (OnPaymentError != null)
            OnPaymentError(sender, e);
        }

        /// <summary>
        /// Forwards cancellations with the original sender and arguments.
        /// </summary>
        void supportsPayment_OnPaymentCancelled(object sender, PaymentCancelledEventArgs e)
        {
            if (OnPaymentCancelled != null)
                OnPaymentCancelled(sender, e);
        }

        private void supportsPayment_OnTokenGenerated(object sender, TokenGeneratedEventArgs e)
        {
          if (OnTokenGenerated != null)
            OnTokenGenerated(sender, e);
        }

        /// <summary>
        /// Forwards token refusals with the original sender and arguments.
        /// </summary>
        private void supportsPayment_OnTokenRefused(object sender, TokenRefusedEventArgs e)
        {
          if (OnTokenRefused != null)
            OnTokenRefused(sender, e);
        }
        #endregion

        #region IStoresPaymentData Implementation
        /// <summary>
        /// Raised when an IStoresPaymentData device asks for payment data to be saved; the device
        /// stays the sender.
        /// </summary>
        public event SavePaymentDataHandler OnSavePaymentData;

        private void PrintPreviousCardPayment_OnSavePaymentData(object sender, SavePaymentDataEventArgs e)
        {
          if (OnSavePaymentData != null)
            OnSavePaymentData(sender, e);
        }
        #endregion

        #region IScansDocument Implementation
        /// <summary>
        /// These three events are raised with the collection as sender, so the arguments are the
        /// only per-device information a subscriber gets.
        /// </summary>
        public event DocumentScannedHandler OnDocumentScanned;
        public event DocumentScanErrorHandler OnDocumentScanError;
        public event DocumentScanCancelledHandler OnDocumentScanCancelled;

        /// <summary>
        /// Unlike the other relays, the three document scan relays pass the collection as sender
        /// rather than the device that raised the event.
        /// </summary>
        void m_DeviceCollection_OnDocumentScanError(object sender, DocumentScanErrorEventArgs e)
        {
            if (OnDocumentScanError != null)
                OnDocumentScanError(this, e);
        }

        void m_DeviceCollection_OnDocumentScanCancelled(object sender, DocumentScanCancelledEventArgs e)
        {
            if (OnDocumentScanCancelled != null)
                OnDocumentScanCancelled(this, e);
        }

        void m_DeviceCollection_OnDocumentScanned(object sender, DocumentScannedEventArgs e)
        {
            // Passing this instead of sender means subscribers cannot identify the scanning device
            // from the sender parameter.
            if(OnDocumentScanned != null)
                OnDocumentScanned(this, e);
        }

        #endregion

        //
        // Payment Provider Events
        //

        public event PaymentProgressHandler OnPaymentProgress;

        /// <summary>
        /// Both this and OnPaymentProgress are fed only by ISupportsPayment devices, through the
        /// relays near the top of the class.
        /// </summary>
        public event CustomCommandCallBackHandler OnCustomCommandCallBack;
	}
}
