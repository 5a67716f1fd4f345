/*
 * Drives a smartcard reader through a late-bound COM object created from PROG_ID and turns its
 * reads into the barcode and smartcard events of the base type. DeviceInitialize only checks that
 * the COM object can be created. RequestBarcodeScan creates the object and reads just the card
 * identifier. RequestSmartcardScan shows a progress form, presents a PIN, then reads every card
 * field through GetField and GetFieldDate. Both scans report an empty card identifier as an error
 * event rather than a result. AddProgress updates the shared progress form field, which exists
 * only while RequestSmartcardScan runs, so reads made by RequestBarcodeScan update nothing.
 */
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Drivers
{

	/// <summary>
	/// Driver to encapsulate operation of Fujitsu DL3400 smartcard reader.
	/// </summary>
	public class DriverFujitsuSmartcard : FujitsuSmartcard, IDriver
	{
		/// <summary>
		/// Progress window shown during a full smartcard read and null at all other times;
		/// AddProgress relies on that null to skip updates.
		/// </summary>
		private UI.frmProgress m_frmProgress;
		#region IDriver

		/// <summary>
		/// Raised by RequestBarcodeScan with the card identifier when that identifier is not empty.
		/// </summary>
		public override event BarcodeReceivedHandler OnBarcodeReceived;
		/// <summary>
		/// Raised once by RequestSmartcardScan with every field read, after the progress form has
		/// been closed.
		/// </summary>
		public override event SmartcardReceivedHandler OnSmartcardReceived;
		/// <summary>
		/// Raised by RequestBarcodeScan with the exception message, or with an empty message when
		/// the card identifier came back empty.
		/// </summary>
		public override event BarcodeErrorHandler OnBarcodeError;
		
		/// <summary>
		/// Raised by RequestSmartcardScan from inside its catch, while the progress form is still
		/// open, or after the form closes with an empty message when the identifier is empty.
		/// </summary>
		public override event SmartcardErrorHandler OnSmartcardError;
		
		/// <summary>
		/// Probes for the COM component by creating one instance and discarding it. Any failure,
		/// including a ProgID that does not resolve to a type, surfaces as
		/// DriverInitialisationFailure.
		/// </summary>
		public void DeviceInitialize()
		{
			try
			{
				// Instantiate a usable instance of COM object
				System.Activator.CreateInstance(System.Type.GetTypeFromProgID(PROG_ID));
			}
			catch
			{
				// The original exception is dropped here, so callers only ever see this fixed
				// message.
				throw new DriverInitialisationFailure("Could not detect Fujitsu ActiveX DLL.");
			}
			finally
			{
				// force garbage collect now as variable goes out of scope
				System.GC.Collect();
				// Waiting for pending finalizers lets the runtime wrapper of the discarded
				// instance be finalized before the method returns.
				System.GC.WaitForPendingFinalizers();
			}
		}

		public void DeviceTerminate()
		{
		}

		/// <summary>
		/// No test is performed; the call returns at once.
		/// </summary>
		public void DeviceTest()
		{
		}

		public override string ToFriendlyName()
		{
			return UI.Strings.FRIENDLYNAME_FUJITSU;
		}

		public override string GetDeviceDetails()
		{
			return UI.Strings.DETAILS_FUJITSU;
		}

		#endregion

		#region Fujitsu

		/// <summary>
		/// ProgID resolved to the late-bound COM type that every read here uses.
		/// </summary>
		const string PROG_ID = "FJSmartCard.CCDAReader";
		/// <summary>
		/// Item whose value serves as the card identifier and, for barcode requests, as the barcode
		/// itself.
		/// </summary>
		private const string FIELD_SMARTCARDID = "SMARTCARDID";
		/// <summary>
		/// Method names invoked by reflection on the COM object; they must match its exposed
		/// members exactly.
		/// </summary>
		private const string METHOD_GETDATAITEM = "GetDataItem";
		private const string METHOD_PRESENTPIN = "PresentPin";
		/// <summary>
		/// Passed to PresentPin before any field is read in RequestSmartcardScan;
		/// RequestBarcodeScan reads without presenting it.
		/// </summary>
		private const string HARDCODED_PIN = "1234";

		/// <summary>
		/// Matches the AddProgress calls of a full read: one for connecting, one for the PIN and
		/// one for each of the 50 field reads, 52 in all. Because AddProgress stops at Maximum,
		/// adding more reads leaves the bar full rather than pushing past it.
		/// </summary>
		private const int ROUGH_FIELD_COUNT = 52; // estimate at number of fields we want to extract

		#region Field name constants

        // field names of smartcard details
        private const string FIELD_CARDNO = "CARDNO";
        /// <summary>
        /// Item names passed to GetDataItem; each string must match the card's item name exactly,
        /// spaces included.
        /// </summary>
        private const string FIELD_SURNAME = "SURNAME";
        private const string FIELD_TITLE = "TITLE";
        private const string FIELD_FORENAMES = "FORENAME";
        private const string FIELD_INITIALS = "MIDDLE INITIALS"; // there is a space between "MIDDLE" and "INITIALS".
        private const string FIELD_DOB = "DATE OF BIRTH";
        private const string FIELD_HOUSENUMBER = "HOUSE NUMBER/NAME";
        private const string FIELD_SUBDWELLING = "SUBDWELLING";
        private const string FIELD_STREETNAME = "STREET";
        private const string FIELD_LOCALITY = "LOCALITY";
        private const string FIELD_POSTTOWN = "POSTAL TOWN";
        private const string FIELD_COUNTY = "COUNTY";
        private const string FIELD_POSTCODE = "POSTCODE";
        private const string FIELD_ADDRESSVALID = "ADDRESS VALID";
        private const string FIELD_DISTRICT = "DISTRICT";
        private const string FIELD_HOMETEL = "HOMETEL";
        private const string FIELD_WORKTEL = "WORKTEL";
        private const string FIELD_MOBILETEL = "MOBILETEL";
        private const string FIELD_EMAIL = "EMAIL";
        private const string FIELD_PRIVACY = "PRIVACY";
        private const string FIELD_NAME = "NAME";
        private const string FIELD_AUTHORITY = "AUTHORITY";
        private const string FIELD_CONCESSION = "CONCESSION";
        private const string FIELD_GENDER = "GENDER";
        private const string FIELD_GENDERCODE = "GENDERCODE";
        private const string FIELD_RESIDENT = "RESIDENT";
        private const string FIELD_ETHNICCODE = "ETHNICCODE";
        private const string FIELD_PASSWORD = "PASSWORD";
        private const string FIELD_ETHNICITY1 = "ETHNICITY1";
        private const string FIELD_ETHNICITY2 = "ETHNICITY2";
        private const string FIELD_NOTES = "NOTES";
        private const string FIELD_AUTHLEVEL = "AUTHLEVEL";
        private const string FIELD_VERIFIEDDATE = "VERIFIEDDATE";
        private const string FIELD_EXPIRYDATE = "EXPIRYDATE";
        private const string FIELD_AGEVERIFIED = "AGEVERIFIED";
        private const string FIELD_STUDENT = "STUDENT";
        private const string FIELD_SPECIALNEEDSCODE = "SPECIALNEEDSCODE";
        private const string FIELD_MOBILITYCODE = "MOBILITYCODE";
        private const string FIELD_UNEMPLOYED = "UNEMPLOYED";
        private const string FIELD_INCOMELEVELCODE = "INCOMELEVELCODE";
        private const string FIELD_STUDENTEXPIRYDATE = "STUDENTEXPIRYDATE";
        private const string FIELD_MOBILITYEXPIRYDATE = "MOBILITYEXPIRYDATE";
        private const string FIELD_UNEMPLOYMENTEXPIRYDATE = "UNEMPLOYMENTEXPIRYDATE";
        private const string FIELD_INCOMELEVELEXPIRYDATE = "INCOMELEVELEXPIRYDATE";
        private const string FIELD_ALLERGIES = "ALLERGIES";
        private const string FIELD_BLOODGROUP = "BLOODGROUP";
        private const string FIELD_SERIOUSILLNESS = "SERIOUSILLNESS";
        private const string FIELD_NHSNUMBER = "NHSNUMBER";
        private const string FIELD_PRACTICE = "PRACTICE";

		#endregion

		/// <summary>
		/// Reads only the card identifier, without presenting a PIN, and raises at most one event:
		/// OnBarcodeError or OnBarcodeReceived, whichever has a handler attached.
		/// </summary>
		public override void RequestBarcodeScan()
		{
			// Stays empty if the read fails; the check after the try turns that into an error
			// event.
			string smartcardId = "";
			try
			{
				// Instantiate a usable instance of COM object
				System.Type fjs1 = System.Type.GetTypeFromProgID(PROG_ID);
				object smartCardObject = System.Activator.CreateInstance(fjs1);

				#region gather field values

				// card ID is special, bar code is actually the ID of smartcard
				smartcardId = GetField(FIELD_SMARTCARDID, fjs1, smartCardObject);

				#endregion

				// garbage collect COM objects no longer in use
				smartCardObject = null;
				fjs1 = null;
				// Clearing the references and forcing a collection lets the COM wrapper be
				// finalized now instead of at some later collection.
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
			}
			catch(System.Exception ex)
			{
				// Any exception, from an unresolved ProgID to a failed GetDataItem call, is
				// reported by its message and ends the request.
				if(OnBarcodeError != null)
					OnBarcodeError(this, new BarcodeErrorEventArgs(this, ex.Message));
				return;
			}

			// GetField maps a null result to empty, so both a null and an empty identifier land
			// here and raise an error with an empty message.
			if(smartcardId == string.Empty)
			{
				if(OnBarcodeError != null)
					OnBarcodeError(this, new BarcodeErrorEventArgs(this, string.Empty));
			}
			else
			{
				if(OnBarcodeReceived != null)
					OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, smartcardId));
			}
		}

		/// <summary>
		/// Performs a full read: shows the progress form, creates the COM object, presents the PIN,
		/// reads the identifier and each detail field in order, then raises one event. If any step
		/// throws, none of the collected values are delivered; only the error event is raised.
		/// </summary>
		public override void RequestSmartcardScan()
		{
			string smartcardId      = "";
			string cardNumber       = "";
			string surnames         = "";
			string title            = "";
			string forenames        = "";
			string initials         = "";
			// Date fields start at MinValue, which equals what GetFieldDate returns for an empty
			// item.
			System.DateTime dob     = System.DateTime.MinValue;
			string houseNumber      = "";
			string subDwelling      = "";
			string street           = "";
			string locality         = "";
			string town             = "";
			string county           = "";
			string postcode         = "";
			string addressValid     = "";
			string district         = "";
			string telephoneMain    = "";
			string telephoneBusiness= "";
			string telephoneMobile  = "";
			string email            = "";
			string optInMail        = "";
			string name             = "";
			string authority        = "";
			string concession       = "";
			string gender           = "";
			string genderCode       = "";
			string resident         = "";
			string ethnicityCode    = "";
			string password         = "";
			string ethnicity        = "";
			string ethnicity2       = "";
			string notes            = "";
			string authLevel        = "";
			System.DateTime verified= System.DateTime.MinValue;
			System.DateTime expires = System.DateTime.MinValue;
			string ageVerified      = "";
			string student          = "";
			string specialNeeds     = "";
			string mobility         = "";
			string unemployed       = "";
			string incomeLevel      = "";
			System.DateTime studentExpires= System.DateTime.MinValue;
			System.DateTime mobilityExpires= System.DateTime.MinValue;
			System.DateTime unempExpires= System.DateTime.MinValue;
			System.DateTime incomeExpires= System.DateTime.MinValue;
			string alergies         = "";
			string bloodgroup       = "";
			string illness          = "";
			string NHSnumber        = "";
			string practice         = "";
			// Declared outside the try so the finally block can clear them.
			System.Type fjs1;
			object smartCardObject;

			try
			{
				// If there is NO matching smartcard object, Activator.CreateInstance will 
				// throw a System.Runtime.InteropServices.COMException exception.

				// Show progress form
				m_frmProgress	= new Torrador.CustomClient.UI.frmProgress();
				m_frmProgress.MainText	= UI.Strings.FUJITSU_PROGRESS_MAIN;
				// The bar advances one step per AddProgress call; ROUGH_FIELD_COUNT explains the
				// count.
				m_frmProgress.Maximum	= ROUGH_FIELD_COUNT; // estimate over num of progress increments we'll perform
				m_frmProgress.Show();

				// update progress form
				AddProgress(UI.Strings.FUJITSU_PROGRESS_CONNECTING);

				// Instantiate a usable instance of COM object
				fjs1 = System.Type.GetTypeFromProgID(PROG_ID);
				smartCardObject = System.Activator.CreateInstance(fjs1);

				// authenticate first
				PresentPin(HARDCODED_PIN, fjs1, smartCardObject);

				#region gather field values

				// card ID is special is its actually the ID of the smartcard
				smartcardId = GetField(FIELD_SMARTCARDID, fjs1, smartCardObject);

                // Each read is a separate late-bound call that also advances the progress form. A
                // throw from any read abandons the rest and goes to the catch below.
                cardNumber          = GetField(FIELD_CARDNO, fjs1, smartCardObject);
                surnames            = GetField(FIELD_SURNAME, fjs1, smartCardObject);
                title               = GetField(FIELD_TITLE, fjs1, smartCardObject);
                forenames           = GetField(FIELD_FORENAMES, fjs1, smartCardObject);
                initials            = GetField(FIELD_INITIALS, fjs1, smartCardObject);
                // Dates go through GetFieldDate, which expects the day, month and year at fixed
                // character positions.
                dob                 = GetFieldDate(FIELD_DOB, fjs1, smartCardObject);
                houseNumber         = GetField(FIELD_HOUSENUMBER, fjs1, smartCardObject);
                subDwelling         = GetField(FIELD_SUBDWELLING, fjs1, smartCardObject);
                street              = GetField(FIELD_STREETNAME, fjs1, smartCardObject);
                locality            = GetField(FIELD_LOCALITY, fjs1, smartCardObject);
                town                = GetField(FIELD_POSTTOWN, fjs1, smartCardObject);
                county              = GetField(FIELD_COUNTY, fjs1, smartCardObject);
                postcode            = GetField(FIELD_POSTCODE, fjs1, smartCardObject);
                addressValid        = GetField(FIELD_ADDRESSVALID, fjs1, smartCardObject);
                district            = GetField(FIELD_DISTRICT, fjs1, smartCardObject);
                telephoneMain       = GetField(FIELD_HOMETEL, fjs1, smartCardObject);
                telephoneBusiness   = GetField(FIELD_WORKTEL, fjs1, smartCardObject);
                telephoneMobile     = GetField(FIELD_MOBILETEL, fjs1, smartCardObject);
                email               = GetField(FIELD_EMAIL, fjs1, smartCardObject);
                optInMail           = GetField(FIELD_PRIVACY, fjs1, smartCardObject);
                name                = GetField(FIELD_NAME, fjs1, smartCardObject);
                authority           = GetField(FIELD_AUTHORITY, fjs1, smartCardObject);
                concession          = GetField(FIELD_CONCESSION, fjs1, smartCardObject);
                gender              = GetField(FIELD_GENDER, fjs1, smartCardObject);
                genderCode          = GetField(FIELD_GENDERCODE, fjs1, smartCardObject);
                resident            = GetField(FIELD_RESIDENT, fjs1, smartCardObject);
                ethnicityCode       = GetField(FIELD_ETHNICCODE, fjs1, smartCardObject);
                password            = GetField(FIELD_PASSWORD, fjs1, smartCardObject);
                ethnicity           = GetField(FIELD_ETHNICITY1, fjs1, smartCardObject);
                ethnicity2          = GetField(FIELD_ETHNICITY2, fjs1, smartCardObject);
                notes               = GetField(FIELD_NOTES, fjs1, smartCardObject);
                authLevel           = GetField(FIELD_AUTHLEVEL, fjs1, smartCardObject);
                verified            = GetFieldDate(FIELD_VERIFIEDDATE, fjs1, smartCardObject);
                expires             = GetFieldDate(FIELD_EXPIRYDATE, fjs1, smartCardObject);
                ageVerified         = GetField(FIELD_AGEVERIFIED, fjs1, smartCardObject);
                student             = GetField(FIELD_STUDENT, fjs1, smartCardObject);
                specialNeeds        = GetField(FIELD_SPECIALNEEDSCODE, fjs1, smartCardObject);
                mobility            = GetField(FIELD_MOBILITYCODE, fjs1, smartCardObject);
                unemployed          = GetField(FIELD_UNEMPLOYED, fjs1, smartCardObject);
                incomeLevel         = GetField(FIELD_INCOMELEVELCODE, fjs1, smartCardObject);
                studentExpires      = GetFieldDate(FIELD_STUDENTEXPIRYDATE, fjs1, smartCardObject);
                mobilityExpires     = GetFieldDate(FIELD_MOBILITYEXPIRYDATE, fjs1, smartCardObject);
                unempExpires        = GetFieldDate(FIELD_UNEMPLOYMENTEXPIRYDATE, fjs1, smartCardObject);
                incomeExpires       = GetFieldDate(FIELD_INCOMELEVELEXPIRYDATE, fjs1, smartCardObject);
                alergies            = GetField(FIELD_ALLERGIES, fjs1, smartCardObject);
                bloodgroup          = GetField(FIELD_BLOODGROUP, fjs1, smartCardObject);
                illness             = GetField(FIELD_SERIOUSILLNESS, fjs1, smartCardObject);
                NHSnumber           = GetField(FIELD_NHSNUMBER, fjs1, smartCardObject);
                practice            = GetField(FIELD_PRACTICE, fjs1, smartCardObject);

				#endregion
			}
			catch(System.Exception ex)
			{
				// Raised before the finally block runs, so handlers see the progress form still
				// open.
				if(OnSmartcardError != null)
					OnSmartcardError(this, new SmartcardErrorEventArgs(this, ex.Message));
				// The finally block still runs after this return and closes the form.
				return;
			}
			finally
			{
				// release COM object references
				smartCardObject = null;
				fjs1 = null;

				// force garbage collect now as variable goes out of scope
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();

				// The form is closed and disposed on both success and failure. The field is reset
				// to null so later AddProgress calls do nothing.
				m_frmProgress.Close();
				m_frmProgress.Dispose();
				m_frmProgress = null;
			}

			// An empty identifier is treated as no card even if other fields were read, and the
			// collected values are then discarded.
			if(smartcardId == string.Empty)
			{
				if(OnSmartcardError != null)
					OnSmartcardError(this, new SmartcardErrorEventArgs(this, string.Empty));
			}
			else
			{
				// Arguments are passed by position, so their order must match the
				// SmartcardReceivedEventArgs constructor.
				if(OnSmartcardReceived != null)
					OnSmartcardReceived(this, new SmartcardReceivedEventArgs(this, 
						smartcardId, cardNumber, surnames, title, forenames, initials, dob, 
						houseNumber, subDwelling, street, locality, town, county, postcode , addressValid, district, 
						telephoneMain, telephoneBusiness, telephoneMobile, 
						email, optInMail,
						name, authority, concession, gender, 
						genderCode, resident, ethnicityCode, password, ethnicity, ethnicity2, 
						notes, authLevel, verified, expires, ageVerified, student, specialNeeds, 
						mobility, unemployed, incomeLevel, studentExpires, mobilityExpires,
						unempExpires, incomeExpires, alergies, bloodgroup, illness, NHSnumber, practice));
			}
		}

		/// <summary>
		/// Reads one item by calling GetDataItem on the COM object through reflection, with the
		/// item name as its only argument. It first advances the progress form with a message built
		/// from that name.
		/// </summary>
		private string GetField(string fieldname, System.Type type, object obj)
		{
			string val = "";
			// Puts the item name in place of the %1 placeholder in the localized progress text.
			string progress = UI.Strings.FUJITSU_PROGRESS_FIELD.Replace("%1", fieldname);

			AddProgress(progress);

			object[] args = new object[] { fieldname };
			// The cast throws if the COM method returns something other than a string. Exceptions
			// are not caught here and reach the caller's catch.
			val = (string)type.InvokeMember(METHOD_GETDATAITEM,
				System.Reflection.BindingFlags.InvokeMethod,
				null, 
				obj, 
				args, 
				System.Globalization.CultureInfo.CurrentCulture);

			// A null item becomes empty, so callers never receive null.
			if(val == null)
				val = string.Empty;
			
			return val;
		}

		/// <summary>
		/// Expects the day in characters 0–1, the month in 3–4 and the year in 6–9; the characters
		/// at positions 2 and 5 are skipped.
		/// </summary>
		private System.DateTime GetFieldDate(string fieldname, System.Type type, object obj)
		{
			string dateval = GetField(fieldname, type, obj);
			// An empty item gives default(DateTime), which equals DateTime.MinValue, the same
			// starting value RequestSmartcardScan uses.
			if(dateval.Length == 0)
				return new System.DateTime(); // return empty uninitialised value (doesn't consider it null, as it would if we return null)
			
			// A value shorter than ten characters makes Substring throw
			// ArgumentOutOfRangeException, which reaches the caller's catch.
			string year   = dateval.Substring(6,4);
			string month  = dateval.Substring(3,2);
			string day    = dateval.Substring(0,2);

			int yeari=0, monthi=0, dayi=0;
			try
			{
				yeari = System.Convert.ToInt32(year, System.Globalization.CultureInfo.CurrentCulture);
				monthi = System.Convert.ToInt32(month, System.Globalization.CultureInfo.CurrentCulture);
				dayi = System.Convert.ToInt32(day, System.Globalization.CultureInfo.CurrentCulture);
			}
			catch
			{
				// nothing
			}

			// The numbers are read in the current thread culture's calendar, so the same digits
			// can give a different Gregorian date under a culture with a non-Gregorian calendar.
			return new System.DateTime(yeari, monthi, dayi, System.Threading.Thread.CurrentThread.CurrentCulture.Calendar);
		}

		/// <summary>
		/// Advances the progress form, then calls PresentPin on the COM object with the PIN. The
		/// return value is ignored, so only a thrown exception stops the reads that follow.
		/// </summary>
		private void PresentPin(string pin, System.Type type, object obj)
		{
			AddProgress(UI.Strings.FUJITSU_PROGRESS_PIN);
			object[] args = new object[] { pin };
			type.InvokeMember(METHOD_PRESENTPIN,
				System.Reflection.BindingFlags.InvokeMethod,
				null, 
				obj, 
				args, 
				System.Globalization.CultureInfo.CurrentCulture);
		}


		/// <summary>
		/// Does nothing when no progress form is open. Otherwise it steps the bar by one, capped at
		/// Maximum, and always replaces the sub-text.
		/// </summary>
		private void AddProgress(string subtext)
		{
			if(m_frmProgress != null)
			{
				// The cap keeps ProgressValue from exceeding Maximum when more steps are made than
				// ROUGH_FIELD_COUNT allows.
				if(m_frmProgress.ProgressValue < m_frmProgress.Maximum)
					m_frmProgress.ProgressValue += 1;
				m_frmProgress.SubText = subtext;
			}
		}
		#endregion
	}
}
