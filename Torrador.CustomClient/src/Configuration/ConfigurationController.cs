/*
 * Turns the XML device configuration into a DeviceCollection of driver objects for the client's
 * hardware. GetConfiguredDevices walks the children of the first Devices element and picks a
 * loader by each child's Driver attribute. Each loader checks that the element name is the device
 * type its driver supports, reads named child elements as settings, optionally validates them and
 * returns a configured driver instance. The main loop then skips entries that implement
 * IDeviceDisabled, or that are OciusWindowless outside messaging-service mode, applies Id and
 * ParentId from attributes and adds the device. The validate flag passes from the public overloads
 * into every loader, but every loader's element-name check throws whether or not it is set.
 */
using Spire.Pdf;
using System;
using System.IO;
using System.IO.Ports;
using System.Security.Policy;
using System.Text;
using System.Threading;
using System.Xml;
using Torrador.CustomClient.Drivers;
using Torrador.CustomClient.Properties;
using Torrador.CustomClient.UI;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Configuration
{
    /// <summary>
    /// Configuration file read to determine the Device setup.
    /// </summary>
    public static class ConfigurationController
    {
        //A list of the xml node names ...
        private const string NODE_DEVICES = "Devices";
        /// <summary>
        /// Attributes read on each device element. Driver selects the loader in the switch and is
        /// also inserted into mismatch messages. Id and ParentId are applied to the device by
        /// GetConfiguredDevices after the loader has returned.
        /// </summary>
        private const string ATTRIBUTE_ID = "Id";
        private const string ATTRIBUTE_PARENTID = "ParentId";
        private const string ATTRIBUTE_DRIVER = "Driver";
        private const string ATTRIBUTE_SETTINGS = "Settings";

        /// <summary>
        /// Device types are compared with element names. "#comment" is the name the XML DOM gives
        /// comment nodes, so comments inside Devices are passed over rather than treated as
        /// devices. Several types share their text with a driver name, but the two are compared
        /// against different things: the element name on one side, the Driver attribute on the
        /// other.
        /// </summary>
        private const string DEVICETYPE_COMMENT = "#comment";
        private const string DEVICETYPE_CAMERA = "Camera";
        private const string DEVICETYPE_SMARTCARDREADER = "SmartcardReader";
        private const string DEVICETYPE_RECEIPTPRINTER = "ReceiptPrinter";
        private const string DEVICETYPE_BARCODESCANNER = "BarcodeScanner";
        private const string DEVICETYPE_TILLDRAWER = "TillDrawer";
        private const string DEVICETYPE_GATECONTROLLER = "GateController";
        /// <summary>
        /// PaymentDevice is the required element name for both the Ocius and the OciusPayware
        /// loaders, so for this element only the Driver attribute decides which driver is built.
        /// </summary>
        private const string DEVICETYPE_PAYMENTDEVICE = "PaymentDevice";
        private const string DEVICETYPE_CARDPRINTER = "CardPrinter";
        private const string DEVICETYPE_RECEIPTIMAGEPRINTER = "ReceiptImagePrinter";
        private const string DEVICETYPE_GANTNER = "Gantner";
        private const string DEVICETYPE_NOIRE = "Noire";
        private const string DEVICETYPE_MONERIS = "Moneris";
        private const string DEVICETYPE_MONERISCLOUD = "MonerisCloud";
        private const string DEVICETYPE_PAXTON = "Paxton";
        private const string DEVICETYPE_CAPITAPINPAD = "CapitaPinpad";
        private const string DEVICETYPE_APGUSBTILLDRAWER = "APGUSBTillDrawer";
        private const string DEVICETYPE_GLOBALPAYMENTSPINPAD = "GlobalPaymentsPinpad";
        /// <summary>
        /// GateKicker and GateKickerMulti are separate element names, each accepted by only its own
        /// loader.
        /// </summary>
        private const string DEVICETYPE_GATEKICKER = "GateKicker";
        private const string DEVICETYPE_CHASEPINPAD = "ChasePinpad";
        private const string DEVICETYPE_GATEKICKERMULTI = "GateKickerMulti";
        /// <summary>
        /// Camera has no matching constant here; the PhotoSelector, VFW, WIA and DirectShow loaders
        /// all require an element named Camera, while the document scanner has its own element
        /// name.
        /// </summary>
        private const string DEVICETYPE_DocumentScanner = "DocumentScanner";
        private const string DEVICETYPE_PaymentExpressPinpad = "PaymentExpressPinpad";
        private const string DEVICETYPE_OCIUSWINDOWLESS = "OciusWindowless";
        private const string DEVICETYPE_BARTENDER = "BarTender";
        private const string DEVICETYPE_GlobalPaymentsUK = "GlobalPaymentsUKPinpad";
        private const string DEVICETYPE_IEVOFINGERPRINTREADER = "IevoFingerPrintReader";
        
        /// <summary>
        /// Values accepted in the Driver attribute, each with its own case in the switch in
        /// GetConfiguredDevices. A C# switch on strings compares exactly, so "serialport" would not
        /// match SerialPort and would fall to the default branch.
        /// </summary>
        private const string DRIVER_KEYBOARDWEDGE = "KeyboardWedge";
        private const string DRIVER_WINDOWSDRIVER = "WindowsDriver";
        private const string DRIVER_PHOTOSELECTOR = "PhotoSelector";
        private const string DRIVER_VIDEOFORWINDOWS = "VFW";
        private const string DRIVER_FUJITSU = "FujitsuSmartcard";
        /// <summary>
        /// The DaisyChainedTillDrawer driver is the only one whose loader requires a ParentId
        /// attribute when validating.
        /// </summary>
        private const string DRIVER_DAISYCHAINEDTILLDRAWER = "DaisyChainedTillDrawer";
        private const string DRIVER_SERIALTILLDRAWER = "SerialTillDrawer";
        private const string DRIVER_NORTECH = "Nortech";
        private const string DRIVER_OCIUS = "Ocius";
        private const string DRIVER_WIA = "WIA";
        private const string DRIVER_SERIALPORT = "SerialPort";
        /// <summary>
        /// The ImagePrinter driver builds a CardPrinter, so its element must be named CardPrinter,
        /// not ImagePrinter.
        /// </summary>
        private const string DRIVER_CARDDRIVER = "ImagePrinter";
        private const string DRIVER_RECEIPTIMAGEDRIVER = "ReceiptImagePrinter";
        private const string DRIVER_GANTNER = "Gantner";
        private const string DRIVER_NOIRE = "Noire";
        private const string DRIVER_MONERIS = "Moneris";
        private const string DRIVER_MONERISCLOUD = "MonerisCloud";
        private const string DRIVER_PAXTON = "Paxton";
        private const string DRIVER_CAPITAPINPAD = "CapitaPinpad";
        private const string DRIVER_APGUSBTILLDRAWER = "APGUSBTillDrawer";
        private const string DRIVER_GLOBALPAYMENTSPINPAD = "GlobalPaymentsPinpad";
        private const string DRIVER_GATEKICKER = "GateKicker";
        private const string DRIVER_GATEKICKERMULTI = "GateKickerMulti";
        private const string DRIVER_CHASEPINPAD = "ChasePinpad";
        private const string DRIVER_DirectShow = "DirectShow";
        private const string DRIVER_DocumentScanner = "DocumentScanner";
        private const string DRIVER_PaymentExpressPinpad = "PaymentExpressPinpad";
        private const string DRIVER_OCIUSWINDOWLESS = "OciusWindowless";
        private const string DRIVER_BARTENDER = "BarTender";
        private const string DRIVER_GLOBALPAYMENTSUKPINPAD = "GlobalPaymentsUKPinpad";
        private const string DRIVER_IEVOFINGERPRINTREADER = "IevoFingerPrintReader";
        private const string DRIVER_OCIUSPAYWARE = "OciusPayware";

        /// <summary>
        /// Names of child elements read as settings through SelectSingleNode, which treats each
        /// name as a relative XPath step and so finds only a direct child element with exactly this
        /// name. WinRDriver, WinDriver and WindowsDriver are three separate names, read by the
        /// receipt-image, card and receipt printer loaders respectively.
        /// </summary>
        private const string SETTING_WINRDRIVER = "WinRDriver";
        private const string SETTING_WINDRIVER = "WinDriver";
        private const string SETTING_WINDOWSDRIVER = "WindowsDriver";
        private const string SETTING_IMAGEFORMAT = "ImageFormat";
        private const string SETTING_TEMPLATE_FILE = "TemplateFile";
        private const string SETTING_CHARACTERMASK = "CharacterMask";
        private const string SETTING_INPUTMASK = "InputMask";
        /// <summary>
        /// TerminatingCharacter is read by both the keyboard wedge and the serial-port barcode
        /// reader; only the keyboard wedge requires it when validating.
        /// </summary>
        private const string SETTING_TERMINATINGCHARACTER = "TerminatingCharacter";
        /// <summary>
        /// MaxTimeBetweenKeys is the keyboard wedge's timing setting; the serial-port reader reads
        /// MaxTimeBetweenChars instead, though both report errors with the keyboard-wedge messages.
        /// </summary>
        private const string SETTING_MAXTIMEBETWEENKEYS = "MaxTimeBetweenKeys";
        private const string SETTING_NEWLINECODE = "NewLineCode";
        private const string SETTING_TILLDRAWERCODE = "TillDrawerCode";
        private const string SETTING_CURRENCYSYMBOLCODE = "CurrencySymbolCode";
        private const string SETTING_RECEIPTCUTCODE = "ReceiptCutCode";
        private const string SETTING_RECEIPTWEIGHTBOLDCODE = "ReceiptWeightBoldCode";
        private const string SETTING_RECEIPTWEIGHTNORMALCODE = "ReceiptWeightNormalCode";
        private const string SETTING_RECEIPTPRINTLEFTCODE = "ReceiptPrintLeftCode";
        private const string SETTING_RECEIPTPRINTCENTRECODE = "ReceiptPrintCentreCode";
        /// <summary>
        /// Start and end sentinels come in two pairs, one read by the keyboard wedge and one by the
        /// serial-port reader; neither pair is checked.
        /// </summary>
        private const string SETTING_KEYBOARDWEDGESTARTSENTINEL = "KeyboardWedgeStartSentinel";
        private const string SETTING_KEYBOARDWEDGEENDSENTINEL = "KeyboardWedgeEndSentinel";
        private const string SETTING_SERIALPORTSTARTSENTINEL = "SerialPortStartSentinel";
        private const string SETTING_SERIALPORTENDSENTINEL = "SerialPortEndSentinel";
        private const string SETTING_PRINTING_MODE = "PrintingMode";
        private const string SETTING_SCANNERNUMBER_SEP = "ScannerNumberSeparator";
        private const string SETTING_SCANNERNUMBER = "ScannerNumber";
        private const string SETTING_SCANNERNUMBER2 = "ScannerNumber2";
        private const string SETTING_SCANNERNUMBER1 = "ScannerNumber1";
        private const string SETTING_ISMEMBERNO = "IsMemberNo";
        /// <summary>
        /// Port is read by the Gantner and Paxton loaders, whereas PortName holds a serial port
        /// name for the till drawer, Nortech, barcode reader and gate kicker loaders.
        /// </summary>
        private const string SETTING_PORT = "Port";
        private const string SETTING_PORTNAME = "PortName";
        private const string SETTING_POPCODE = "PopCode";
        /// <summary>
        /// VfwDeviceNumber is read only by the VFW loader; VideoDeviceNumber is read by the
        /// DirectShow and document scanner loaders.
        /// </summary>
        private const string SETTING_VFWDEVICE = "VfwDeviceNumber";
        private const string SETTING_VIDEODEVICE = "VideoDeviceNumber";
        private const string SETTING_FRAMERATE = "FrameRate";
        private const string SETTING_RESOLUTIONX = "ResolutionWidth";
        private const string SETTING_RESOLUTIONY = "ResolutionHeight";
        private const string SETTING_VIEWFINDERWIDTH = "ViewFinderWidth";
        private const string SETTING_VIEWFINDERHEIGHT = "ViewFinderHeight";
        private const string SETTING_DISPLAYVIEWFINDER = "DisplayViewFinder";
        /// <summary>
        /// GateList is read as plain text by the Nortech and Paxton loaders; the Nortech loader
        /// copies it to the driver unparsed.
        /// </summary>
        private const string SETTING_GATELIST = "GateList";
        private const string SETTING_AUTORESET = "AutoReset";
        /// <summary>
        /// IpAddress and IpPort are shared by the Ocius, Chase, OciusWindowless, Ievo and
        /// OciusPayware loaders; each loader applies its own rules to them.
        /// </summary>
        private const string SETTING_IPADDRESS = "IpAddress";
        private const string SETTING_IPPORT = "IpPort";
        private const string SETTING_GATEOPENTIME = "GateOpenTime";
        /// <summary>
        /// Timeout is read by several loaders with different rules: the Ocius, Chase and
        /// GlobalPayments loaders convert it unconditionally, Noire and PaymentExpress fall back to
        /// 0, and OciusWindowless applies it only when it parses.
        /// </summary>
        private const string SETTING_TIMEOUT = "Timeout";
        private const string SETTING_LOGFILE = "Logfile";
        private const string SETTING_MAXTIMEBETWEENCHARS = "MaxTimeBetweenChars";
        /// <summary>
        /// Password is read by the Gantner, Noire and Paxton loaders; Noire and Paxton require it
        /// when validating.
        /// </summary>
        private const string SETTING_PASSWORD = "Password";
        private const string SETTING_TEXTLOCKERINUSE = "TextLockerInUse";
        private const string SETTING_TEXTACCESSDENIED = "TextAccessDenied";
        private const string SETTING_TEXTENTRYALLOWED = "TextEntryAllowed";
        private const string SETTING_TEXTEXITALLOWED = "TextExitAllowed";
        private const string SETTING_GATENUMBER = "GateNumber";
        /// <summary>
        /// ReceiptFolder, ReceiptName and PrinterName are read only by the OciusWindowless loader,
        /// which requires all three when validating.
        /// </summary>
        private const string SETTING_RECEIPT_FOLDER = "ReceiptFolder";
        private const string SETTING_RECEIPT_NAME = "ReceiptName";        
        private const string SETTING_PRINTER_NAME = "PrinterName";
        private const string SETTING_DIRECTORY = "Directory";

        /// <summary>
        /// Settings read by the Noire loader. SETTING_TerminalId and SETTING_TERMINAL_ID further
        /// down hold the same text, so both name the same element.
        /// </summary>
        private const string SETTING_TerminalId = "TerminalId";
        private const string SETTING_TerminalIpAddress = "TerminalIpAddress";
        private const string SETTING_TDMSIpAddress = "TDMSIpAddress";
        private const string SETTING_TDMSIpAddressPort = "TDMSIpAddressPort";
        private const string SETTING_LOGINNAME = "LoginName";
        /// <summary>
        /// BarcodeCode and BarcodeEndCode are copied as raw text onto the receipt printer, like the
        /// other receipt printer codes.
        /// </summary>
        private const string SETTING_BARCODECODE = "BarcodeCode";
        private const string SETTING_BARCODEENDCODE = "BarcodeEndCode";
        private const string SETTING_Host = "Host";
        /// <summary>
        /// Settings for the CapitaPinpad loader; the port is named SmartClientPort, not IpPort.
        /// </summary>
        private const string SETTING_SMARTGATEWAYSERVICEURL = "SmartGatewayServiceUrl";
        private const string SETTING_SMARTCLIENTADDRESS = "SmartClientAddress";
        private const string SETTING_SMARTCLIENTPORT = "SmartClientPort";
        /// <summary>
        /// The Moneris serial port element is named COMPort and is kept as text rather than parsed.
        /// </summary>
        private const string SETTING_ComPort = "COMPort";
        private const string SETTING_CommandTimeout = "CommandTimeout";
        private const string SETTING_PromptTimeout = "PromptTimeout";
        private const string SETTING_AutoInitializeDaily = "AutoInitializeDaily";
        private const string SETTING_GatewayUrl = "GatewayUrl";
        /// <summary>
        /// These six are public, so other code can refer to the same element names. The receipt
        /// printer loader reads CodePage, UseWindowsDriver, QRCodeType and the two margins; the
        /// DirectShow and document scanner loaders read VideoBitsPerPixel.
        /// </summary>
        public const string SETTING_VideoBitsPerPixel = "VideoBitsPerPixel";
        public const string SETTING_CodePage = "CodePage";
        public const string SETTING_USEWINDOWSDRIVER = "UseWindowsDriver";
        public const string SETTING_QRCODETYPE = "QRCodeType";
        public const string SETTING_MARGINLEFT = "MarginLeft";
        public const string SETTING_MARGINTOP = "MarginTop";
                
        /// <summary>
        /// OciusPayware reads two ports under these names instead of IpPort.
        /// </summary>
        private const string SETTING_TXN_IPPORT = "TxnPort";
        private const string SETTING_STATUS_IPPORT = "StatusPort";

        /// <summary>
        /// Settings read by LoadMonerisCloud through GetSetting.
        /// </summary>
        private const string SETTING_TERMINAL_ID = "TerminalId";
        private const string SETTING_POLLING_INTERVAL = "PollingInterval";
        private const string SETTING_REQUEST_TIMEOUT = "RequestTimeout";

        /// <summary>
        /// Gets a collection of Configured devices using the default configured Xml file.
        /// </summary>
        /// <returns>Collection of configured devices.</returns>
        public static DeviceCollection GetConfiguredDevices()
        {
            // Reads the whole file named by Utility.GetDevicesFileName and parses it with
            // validation on. The file is read before the parsing overload's try block is entered,
            // so a missing or locked file surfaces as the file-system exception itself, not as a
            // ConfigurationException.
            return GetConfiguredDevices(File.ReadAllText(Utility.GetDevicesFileName()), true);
        }

        /// <summary>
        /// Gets a collection of Configured devices using the default configured Xml file.
        /// </summary>
        /// <param name="validate">Validate the Configuration Data.</param>
        /// <returns>Collection of configured devices.</returns>
        public static DeviceCollection GetConfiguredDevices(bool validate)
        {
            // With validate false, loaders skip their required-field and range checks, but they
            // still throw on element-name mismatches and on numeric text that is converted with
            // Convert.ToInt32.
            return GetConfiguredDevices(File.ReadAllText(Utility.GetDevicesFileName()), validate);
        }

        /// <summary>
        /// Gets a Collection of configured devices.
        /// </summary>
        /// <param name="xml">Xml config data containing information about the configured devices.</param>
        /// <param name="validate">Validate the Configuration Data.</param>
        /// <returns>Collection of configured devices.</returns>
        public static DeviceCollection GetConfiguredDevices(string xml, bool validate)
        {
            // All of the parsing runs inside one try. Any failure, including a
            // ConfigurationException thrown by a loader, is rethrown as a new
            // ConfigurationException built from the message alone, so the original type, inner
            // exception and stack trace are lost.
            try
            {
                DeviceCollection configuredDevices = new DeviceCollection();

                XmlDocument configurationDoc = new XmlDocument();
                // With no resolver, the parser does not fetch external resources such as DTDs or
                // external entities that the document references.
                configurationDoc.XmlResolver = null;
                // Malformed XML makes LoadXml throw an XmlException, which the catch below wraps.
                configurationDoc.LoadXml(xml);

                // Takes the first Devices element anywhere in the document; children of any later
                // Devices element are ignored. If there is none, the list indexer returns null and
                // reading ChildNodes throws, which surfaces as a ConfigurationException.
                XmlNodeList deviceNodes = configurationDoc.GetElementsByTagName(ConfigurationController.NODE_DEVICES)[0].ChildNodes;

                foreach (XmlNode deviceNode in deviceNodes)
                {
                    // Starts as a plain Device and is replaced by the loader's result; it stays
                    // plain only when the driver name is not recognised.
                    Device device = new Device();
                    // LocalName is the element name without any namespace prefix. For a comment
                    // node it is "#comment", which the check below relies on.
                    string deviceType = deviceNode.LocalName;
                    string deviceDriver = string.Empty;
                    // Records a default-branch hit so the unknown-driver error can be raised
                    // later, after the disabled check.
                    bool invalidDriver = false;

                    //Ignore all elements that are not device entries in config file ...
                    if (deviceType != ConfigurationController.DEVICETYPE_COMMENT)
                    {
                        // Every non-comment child needs a Driver attribute. Without one, the
                        // lookup returns null and reading InnerText throws. A text or
                        // processing-instruction child has no attribute collection and fails the
                        // same way, ending the whole load.
                        deviceDriver = deviceNode.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

                        // Each driver name maps to one loader, which receives the element and the
                        // validate flag and throws if the element name is not the device type that
                        // driver supports. Example: <Camera Driver="VFW"> goes to LoadVfw and
                        // loads, while <TillDrawer Driver="VFW"> also reaches LoadVfw, which
                        // throws a mismatch error.
                        switch (deviceDriver)
                        {
                            
                            case DRIVER_KEYBOARDWEDGE:
                                device = LoadKeyboardWedge(deviceNode, validate);
                                break;
                            case DRIVER_WINDOWSDRIVER:
                                device = LoadReceiptPrinter(deviceNode, validate);
                                break;
                            case DRIVER_PHOTOSELECTOR:
                                device = LoadPhotoSelector(deviceNode, validate);
                                break;
                            case DRIVER_VIDEOFORWINDOWS:
                                device = LoadVfw(deviceNode, validate);
                                break;
                            case DRIVER_FUJITSU:
                                device = LoadFujitsuSmartcard(deviceNode, validate);
                                break;
                            case DRIVER_DAISYCHAINEDTILLDRAWER:
                                device = LoadDaisyChainedTillDrawer(deviceNode, validate);
                                break;
                            case DRIVER_SERIALTILLDRAWER:
                                device = LoadSerialTillDrawer(deviceNode, validate);
                                break;
                            case DRIVER_NORTECH:
                                device = LoadNortech(deviceNode, validate);
                                break;
                            case DRIVER_OCIUS:
                                device = LoadOcius(deviceNode, validate);
                                break;
                            case DRIVER_WIA:
                                device = LoadWia(deviceNode, validate);
                                break;
                            case DRIVER_SERIALPORT:
                                device = LoadSerialPortBarcodeReader(deviceNode, validate);
                                break;
                            case DRIVER_CARDDRIVER:
                                device = LoadCardPrinter(deviceNode, validate);
                                break;
                            case DRIVER_RECEIPTIMAGEDRIVER:
                                device = LoadReceiptImagePrinter(deviceNode, validate);
                                break;
                            case DRIVER_GANTNER:
                                device = loadGantner(deviceNode, validate);
                                break;
                            case DRIVER_NOIRE:
                                device = loadNoire(deviceNode, validate);
                                break;
                            case DRIVER_MONERIS:
                                device = loadMoneris(deviceNode, validate);
                                break;
                            case DRIVER_MONERISCLOUD:
                                device = LoadMonerisCloud(deviceNode, validate);
                                break;
                            case DRIVER_PAXTON:
                                device = LoadPaxton(deviceNode, validate);
                                break;
                            case DRIVER_CAPITAPINPAD:
                                device = LoadCapitaPinpad(deviceNode, validate);
                                break;
                            case DRIVER_APGUSBTILLDRAWER:
                                device = LoadAPGUSBTillDrawer(deviceNode, validate);
                                break;
                            case DRIVER_GLOBALPAYMENTSPINPAD:
                                device = LoadGlobalPaymentsPinpad(deviceNode, validate);
                                break;
                            case DRIVER_GATEKICKER:
                                device = LoadGateKicker(deviceNode, validate);
                                break;
                            case DRIVER_GATEKICKERMULTI:
                                device = LoadGateKickerMulti(deviceNode, validate);
                                break;
                            case DRIVER_CHASEPINPAD:
                                device = LoadChasePinpad(deviceNode, validate);
                                break;
                            case DRIVER_DirectShow:
                                device = LoadDirectShow(deviceNode, validate);
                                break;
                            case DRIVER_DocumentScanner:
                                device = LoadDocumentScanner(deviceNode, validate);
                                break;
                            case DRIVER_PaymentExpressPinpad:
                                device = LoadPaymentExpressPinpad(deviceNode, validate);
                                break;
                            case DRIVER_OCIUSWINDOWLESS:
                                device = LoadOciusWindowLess(deviceNode, validate);
                                break;
                            case DRIVER_BARTENDER:
                                device = LoadBarTender(deviceNode, validate);
                                break;
                            case DRIVER_GLOBALPAYMENTSUKPINPAD:
                                device = LoadGlobalPaymentsUKPinpad(deviceNode, validate);
                                break;
                            case DRIVER_IEVOFINGERPRINTREADER:
                                device = LoadIevoFingerPrintReader(deviceNode, validate);
                                break;
                            case DRIVER_OCIUSPAYWARE:
                                device = LoadOciusPayware(deviceNode, validate);
                                break;
                            // An unknown driver leaves device as the plain Device. The error is
                            // raised further down only when validating, so with validate false the
                            // plain Device is still given an Id and added to the collection.
                            default:
                                invalidDriver = true;
                                break;
                        }

                        // The as-cast yields null for any device that does not implement
                        // IDeviceDisabled; that null case is the one that gets added below. A
                        // loader result that does implement the interface is dropped without its
                        // Id ever being read or checked.
                        IDeviceDisabled disabled = device as IDeviceDisabled;

                        // If driver is for OciusWindowless, but Custom Client is not set for internet use then don't process this .... 
                        if (device is OciusWindowless && AppConfiguration.CommunicationMethod != Constants.MessagingService)
                        {
                            // Skipped before the Id checks, so an OciusWindowless entry outside
                            // messaging-service mode is never added. LoadOciusWindowLess has
                            // nonetheless already run, and any validation error it raised has
                            // already ended the whole load.
                            continue;
                        }

                        //Note - Don't process if disabled currently ... same effect as NOT having the device definition there ...
                        if (disabled == null)
                        {
                            // Raised only when validating; the resource text's %1 placeholder is
                            // replaced with the unrecognised driver name.
                            if (validate && invalidDriver)
                            {
                                throw new Configuration.ConfigurationException(Torrador.CustomClient.Properties.Resources.CONFIG_NO_DRIVER.Replace("%1", deviceDriver));
                            }
                            
                            // Id is required whether or not validation is on; its absence always
                            // ends the load.
                            if (deviceNode.Attributes[ConfigurationController.ATTRIBUTE_ID] == null)
                            {
                                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOID.Replace("%1", deviceDriver));
                            }

                            // Convert.ToInt32 throws on non-numeric or out-of-range text such as
                            // "A1" or "3000000000", ending the whole load. When validating, Id
                            // must be at least 1, so 0 and negatives fail; without validation they
                            // are accepted. Two entries with the same Id are both added, since
                            // nothing here compares Ids.
                            int id = Convert.ToInt32(deviceNode.Attributes[ConfigurationController.ATTRIBUTE_ID].InnerText);
                            if (validate && id < 1)
                            {
                                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_IDNOTVALUD.Replace("%1", deviceDriver));
                            }

                            device.DeviceId = id;

                            // ParentId is optional. When present it is parsed the same way as Id
                            // but not range-checked; when absent the device gets -1.
                            if (deviceNode.Attributes[ConfigurationController.ATTRIBUTE_PARENTID] != null)
                            {
                                device.ParentDeviceId = Convert.ToInt32(deviceNode.Attributes[ConfigurationController.ATTRIBUTE_PARENTID].InnerText);
                            }
                            else
                            {
                                device.ParentDeviceId = -1;
                            }

                            // Devices are added in document order.
                            configuredDevices.Add(device);
                        }
                    }
                }

                // An empty Devices element, or one holding only comments, yields an empty
                // collection.
                return configuredDevices;
            }
            catch (Exception exception)
            {
                throw new Configuration.ConfigurationException(exception.Message);
            }
        }

        #region Load a Fujitsu Smartcard from Xml

        /// <summary>
        /// Returns a new DriverFujitsuSmartcard without reading the element, checking its name or
        /// using validate. Any element name with Driver="FujitsuSmartcard" is accepted, and no
        /// settings are read.
        /// </summary>
        private static FujitsuSmartcard LoadFujitsuSmartcard(XmlNode deviceNode, bool validate)
        {
            return new DriverFujitsuSmartcard();
        }

        #endregion

        #region Load a ReceiptPrinter from Xml

        /// <summary>
        /// Builds a DriverReceiptPrinter from a ReceiptPrinter element. Every escape-code setting
        /// is copied as raw text, or as an empty string when missing, and only WindowsDriver is
        /// required, and only under validation. Margins, code page, the windows-driver switch and
        /// the QR code type are parsed with fallbacks, so bad text for them never throws here.
        /// </summary>
        private static ReceiptPrinter LoadReceiptPrinter(XmlNode node, bool validate)
        {
            // node.Name is the qualified element name and must equal the device type exactly,
            // letter case included.
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverReceiptPrinter receiptPrinter = new DriverReceiptPrinter();

            if (deviceType != ConfigurationController.DEVICETYPE_RECEIPTPRINTER)
            {
                // Thrown whether or not validate is set. %1 becomes the element name and %2 the
                // driver, so Driver="WindowsDriver" placed on a <Camera> element reports Camera
                // and WindowsDriver.
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            // Each setting is looked up twice, once to test for presence and once to read it.
            // InnerText joins all text beneath the element, so a value such as "27,112" is passed
            // on unchanged as a string; missing elements become empty strings, which the driver
            // receives as they are.
            string windowsDriver = node.SelectSingleNode(ConfigurationController.SETTING_WINDOWSDRIVER) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_WINDOWSDRIVER).InnerText;
            string newLineCode = node.SelectSingleNode(ConfigurationController.SETTING_NEWLINECODE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_NEWLINECODE).InnerText;
            string tillDrawerCode = node.SelectSingleNode(ConfigurationController.SETTING_TILLDRAWERCODE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_TILLDRAWERCODE).InnerText;
            string currencyCode = node.SelectSingleNode(ConfigurationController.SETTING_CURRENCYSYMBOLCODE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_CURRENCYSYMBOLCODE).InnerText;
            string receiptCutCode = node.SelectSingleNode(ConfigurationController.SETTING_RECEIPTCUTCODE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_RECEIPTCUTCODE).InnerText;
            string barcodeCode = node.SelectSingleNode(ConfigurationController.SETTING_BARCODECODE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_BARCODECODE).InnerText;
            string barcodeEndCode = node.SelectSingleNode(ConfigurationController.SETTING_BARCODEENDCODE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_BARCODEENDCODE).InnerText;
            string receiptWeightBoldCode = node.SelectSingleNode(ConfigurationController.SETTING_RECEIPTWEIGHTBOLDCODE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_RECEIPTWEIGHTBOLDCODE).InnerText;
            string receiptWeightNormalCode = node.SelectSingleNode(ConfigurationController.SETTING_RECEIPTWEIGHTNORMALCODE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_RECEIPTWEIGHTNORMALCODE).InnerText;
            string receiptPrintCentreCode = node.SelectSingleNode(ConfigurationController.SETTING_RECEIPTPRINTCENTRECODE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_RECEIPTPRINTCENTRECODE).InnerText;
            string receiptPrintLeftCode = node.SelectSingleNode(ConfigurationController.SETTING_RECEIPTPRINTLEFTCODE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_RECEIPTPRINTLEFTCODE).InnerText;

            string codePage = node.SelectSingleNode(ConfigurationController.SETTING_CodePage) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_CodePage).InnerText;
            string useWindowsDriverString = node.SelectSingleNode(ConfigurationController.SETTING_USEWINDOWSDRIVER) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_USEWINDOWSDRIVER).InnerText;
            // QRCodeType is the one setting here that defaults to "None" rather than to an empty
            // string when its element is missing.
            string qrCodeType = node.SelectSingleNode(ConfigurationController.SETTING_QRCODETYPE) == null ? "None" : node.SelectSingleNode(ConfigurationController.SETTING_QRCODETYPE).InnerText;
            // Margins fall back to 0 when missing or not a whole number: "12" gives 12, while
            // "12.5" and "abc" give 0. Negative numbers such as "-3" parse and are passed through.
            int marginLeft = 0;
            if (node.SelectSingleNode(ConfigurationController.SETTING_MARGINLEFT) != null) 
            {
                if (!int.TryParse(node.SelectSingleNode(ConfigurationController.SETTING_MARGINLEFT).InnerText, out marginLeft))
                {
                    marginLeft = 0;
                }
            }
            int marginTop = 0;
            if (node.SelectSingleNode(ConfigurationController.SETTING_MARGINTOP) != null)
            {
                if (!int.TryParse(node.SelectSingleNode(ConfigurationController.SETTING_MARGINTOP).InnerText, out marginTop))
                {
                    marginTop = 0;
                }
            }

            // Only WindowsDriver is enforced; all the code settings may be empty even when
            // validating. Because this runs after every setting has been read, a wrong element
            // name is reported before a missing driver.
            if (validate && windowsDriver == string.Empty)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_RECEIPT_NODRIVER);
            }

            receiptPrinter.WindowsDriver = windowsDriver;
            receiptPrinter.NewLineCode = newLineCode;
            receiptPrinter.TillDrawerCode = tillDrawerCode;
            receiptPrinter.CurrencySymbolCode = currencyCode;
            receiptPrinter.ReceiptCutCode = receiptCutCode;
            receiptPrinter.BarcodeCode = barcodeCode;
            receiptPrinter.BarcodeEndCode = barcodeEndCode;
            receiptPrinter.ReceiptWeightBoldCode = receiptWeightBoldCode;
            receiptPrinter.ReceiptWeightNormalCode = receiptWeightNormalCode;
            receiptPrinter.ReceiptPrintCentreCode = receiptPrintCentreCode;
            receiptPrinter.ReceiptPrintLeftCode = receiptPrintLeftCode;
            receiptPrinter.MarginLeft = marginLeft;
            receiptPrinter.MarginTop = marginTop;
            

            // CodePage and UseWindowsDriver are assigned only when present and parsable; otherwise
            // the driver keeps the value it was constructed with. bool.TryParse accepts only true
            // or false, in any letter case, so "Y" or "1" leave UseWindowsDriver unchanged.
            int iCodePage;
            if (!string.IsNullOrEmpty(codePage) && int.TryParse(codePage, out iCodePage))
            {
                receiptPrinter.CodePage = iCodePage;
            }

            bool bUseWindowsDriver;
            if (!string.IsNullOrEmpty(useWindowsDriverString) && bool.TryParse(useWindowsDriverString, out bUseWindowsDriver))
            {
                receiptPrinter.UseWindowsDriver = bUseWindowsDriver;
            }

            // An element that is present but empty skips this block and leaves the driver's own
            // QRCodeType. Otherwise the value is matched ignoring case and normalised: "epson"
            // becomes "Epson", "STAR" becomes "Star", and anything else, including a misspelling,
            // becomes "None".
            if (!string.IsNullOrEmpty(qrCodeType))
            {
                if (string.Equals(qrCodeType, "Epson", StringComparison.CurrentCultureIgnoreCase))
                {
                    receiptPrinter.QRCodeType = qrCodeType = "Epson";
                }
                else if (string.Equals(qrCodeType, "Star", StringComparison.CurrentCultureIgnoreCase))
                {
                    receiptPrinter.QRCodeType = qrCodeType = "Star";
                }
                else
                {
                    receiptPrinter.QRCodeType = "None";
                }                
            }
          
            return receiptPrinter;
        }

        #endregion

        #region Load a CardPrinter from Xml

        /// <summary>
        /// Builds a DriverCardPrinter from a CardPrinter element, selected by
        /// Driver="ImagePrinter". WinDriver and TemplateFile are both required under validation.
        /// PrintingMode falls back to 0 when missing or not a whole number, so "2" gives 2 and
        /// "two" gives 0.
        /// </summary>
        private static CardPrinter LoadCardPrinter(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverCardPrinter driver = new DriverCardPrinter();

            if (deviceType != ConfigurationController.DEVICETYPE_CARDPRINTER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string windowsDriver = node.SelectSingleNode(ConfigurationController.SETTING_WINDRIVER) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_WINDRIVER).InnerText;
            string templateFile = node.SelectSingleNode(ConfigurationController.SETTING_TEMPLATE_FILE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_TEMPLATE_FILE).InnerText;
            int printingMode = 0;
            if (node.SelectSingleNode(ConfigurationController.SETTING_PRINTING_MODE) != null)
            {
                if (!int.TryParse(node.SelectSingleNode(ConfigurationController.SETTING_PRINTING_MODE).InnerText, out printingMode))
                {
                    printingMode = 0;
                }
            }

            // The driver check comes first, so an element lacking both values reports only the
            // missing driver.
            if (validate && windowsDriver == string.Empty)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_CARD_NODRIVER);
            }

            if (validate && templateFile == string.Empty)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_CARD_NOTEMPLATE);
            }

            driver.WinDriver = windowsDriver;
            driver.TemplateFile = templateFile;
            driver.PrintingMode = printingMode;
            return driver;
        }

        #endregion

        #region Load a ReceiptImagePrinter from Xml

        /// <summary>
        /// Builds a DriverReceiptImagePrinter from a ReceiptImagePrinter element. Its one setting
        /// is WinRDriver, not WinDriver or WindowsDriver, and it is required under validation.
        /// </summary>
        private static ReceiptImagePrinter LoadReceiptImagePrinter(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverReceiptImagePrinter driver = new DriverReceiptImagePrinter();

            if (deviceType != ConfigurationController.DEVICETYPE_RECEIPTIMAGEPRINTER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string windowsDriver = node.SelectSingleNode(ConfigurationController.SETTING_WINRDRIVER) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_WINRDRIVER).InnerText;

            if (validate && windowsDriver == string.Empty)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_RECEIPTIMAGE_NODRIVER);
            }

            driver.WinRDriver = windowsDriver;
            return driver;
        }

        #endregion

        #region Load a KeyboardWedge from Xml

        /// <summary>
        /// Builds a DriverKeyboardWedge from a BarcodeScanner element. All settings are read as
        /// text. When validating, TerminatingCharacter and MaxTimeBetweenKeys are required and
        /// MaxTimeBetweenKeys must be a whole number above zero. The driver's Initialize is called
        /// only when validating, before it is returned.
        /// </summary>
        private static KeyboardWedge LoadKeyboardWedge(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverKeyboardWedge keyboardWedge = new DriverKeyboardWedge();

            // Stays 0 if conversion fails with validation off, so the wedge can be returned with a
            // zero key gap.
            int iTimeBetweenKeys = 0;

            if (deviceType != ConfigurationController.DEVICETYPE_BARCODESCANNER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            // Missing elements become empty strings. The masks, sentinels and scanner number are
            // stored as given, with no check even when validating.
            string characterMask = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_CHARACTERMASK) == null)
            {
                characterMask = string.Empty;
            }
            else
            {
                characterMask = node.SelectSingleNode(ConfigurationController.SETTING_CHARACTERMASK).InnerText;
            }

            string inputMask = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_INPUTMASK) == null)
            {
                inputMask = string.Empty;
            }
            else
            {
                inputMask = node.SelectSingleNode(ConfigurationController.SETTING_INPUTMASK).InnerText;
            }

            string terminatingCharacter = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_TERMINATINGCHARACTER) == null)
            {
                terminatingCharacter = string.Empty;
            }
            else
            {
                terminatingCharacter = node.SelectSingleNode(ConfigurationController.SETTING_TERMINATINGCHARACTER).InnerText;
            }

            string maxKeyMilliseconds = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_MAXTIMEBETWEENKEYS) == null)
            {
                maxKeyMilliseconds = string.Empty;
            }
            else
            {
                maxKeyMilliseconds = node.SelectSingleNode(ConfigurationController.SETTING_MAXTIMEBETWEENKEYS).InnerText;
            }

            string keyboardWedgeStartSentinel = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_KEYBOARDWEDGESTARTSENTINEL) == null)
            {
                keyboardWedgeStartSentinel = string.Empty;
            }
            else
            {
                keyboardWedgeStartSentinel = node.SelectSingleNode(ConfigurationController.SETTING_KEYBOARDWEDGESTARTSENTINEL).InnerText;
            }

            string keyboardWedgeEndSentinel = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_KEYBOARDWEDGEENDSENTINEL) == null)
            {
                keyboardWedgeEndSentinel = string.Empty;
            }
            else
            {
                keyboardWedgeEndSentinel = node.SelectSingleNode(ConfigurationController.SETTING_KEYBOARDWEDGEENDSENTINEL).InnerText;
            }

            // The checks run in this order, so when both are missing the terminating character is
            // the one reported.
            if (validate && terminatingCharacter == string.Empty)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_KEYBOARDWEDGE_TERMINATING);
            }

            if (validate && maxKeyMilliseconds == string.Empty)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMAXTIMEBETWEENKEYS);
            }
            
            // Convert.ToInt32 throws on empty, non-numeric or out-of-range text. With validate on,
            // that becomes a specific configuration error; with it off, the exception is swallowed
            // and the value stays 0. Example: "75" gives 75, while "75ms" throws when validating
            // and gives 0 otherwise.
            try
            {
                iTimeBetweenKeys = Convert.ToInt32(maxKeyMilliseconds);
            }
            catch
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMAXTIMEBETWEENKEYS1);
                }
            }

            // Zero and negatives such as "-10" convert successfully but are rejected only when
            // validating; this message is a literal, not a resource string.
            if (iTimeBetweenKeys <= 0)
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("'MaxTimeBetweenKeys' must be greater than zero");
                }
            }

            string scannerNumber = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_SCANNERNUMBER) == null)
            {
                scannerNumber = string.Empty;
            }
            else
            {
                scannerNumber = node.SelectSingleNode(ConfigurationController.SETTING_SCANNERNUMBER).InnerText;
            }


            keyboardWedge.CharacterMask = characterMask;
            keyboardWedge.InputMask = inputMask;
            keyboardWedge.TerminatingCharacter = terminatingCharacter;
            keyboardWedge.MaxTimeBetweenKeys = iTimeBetweenKeys;
            keyboardWedge.KeyboardWedgeStartSentinel = keyboardWedgeStartSentinel;
            keyboardWedge.KeyboardWedgeEndSentinel = keyboardWedgeEndSentinel;
            keyboardWedge.ScannerNumber = scannerNumber;
            // Only validated loads call Initialize; an unvalidated load returns the wedge without
            // this call.
            if (validate)
            {
                keyboardWedge.Initialize();
            }

            return keyboardWedge;
        }
        #endregion

        #region Load a PhotoSelector from Xml

        /// <summary>
        /// Builds a DriverPhotoSelector; it accepts only a Camera element and reads no settings.
        /// </summary>
        private static PhotoSelector LoadPhotoSelector(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverPhotoSelector photoSelector = new DriverPhotoSelector();

            if (deviceType != ConfigurationController.DEVICETYPE_CAMERA)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            return photoSelector;
        }
        #endregion

        #region Load a Vfw from Xml

        /// <summary>
        /// Builds a DriverVfw from a Camera element. Each numeric setting is applied only when its
        /// text is non-empty, so otherwise the driver's default stays. Non-numeric text throws
        /// through Convert.ToInt32 whether or not validate is set. The two flags accept Y or TRUE
        /// in any letter case.
        /// </summary>
        private static Vfw LoadVfw(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverVfw vfw = new DriverVfw();

            if (deviceType != ConfigurationController.DEVICETYPE_CAMERA)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string vfwDevice = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_VFWDEVICE) == null)
            {
                vfwDevice = string.Empty;
            }
            else
            {
                vfwDevice = node.SelectSingleNode(ConfigurationController.SETTING_VFWDEVICE).InnerText;
            }

            // FrameRate alone defaults to "0" when its element is missing, so a missing FrameRate
            // sets the property to 0 instead of keeping the driver's default. An empty FrameRate
            // element keeps the default.
            string frameRate = node.SelectSingleNode(ConfigurationController.SETTING_FRAMERATE) == null ? "0" : node.SelectSingleNode(ConfigurationController.SETTING_FRAMERATE).InnerText;
            string resolutionX = node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONX) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONX).InnerText;
            string resolutionY = node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONY) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONY).InnerText;
            string viewFinderX = node.SelectSingleNode(ConfigurationController.SETTING_VIEWFINDERWIDTH) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_VIEWFINDERWIDTH).InnerText;
            string viewFinderY = node.SelectSingleNode(ConfigurationController.SETTING_VIEWFINDERHEIGHT) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_VIEWFINDERHEIGHT).InnerText;
            string viewFinderDisplay = node.SelectSingleNode(ConfigurationController.SETTING_DISPLAYVIEWFINDER) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_DISPLAYVIEWFINDER).InnerText;
            string autoReset = node.SelectSingleNode(ConfigurationController.SETTING_AUTORESET) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_AUTORESET).InnerText;

            // Example: <ResolutionWidth>640</ResolutionWidth> gives 640, whereas "640px" throws a
            // FormatException that ends the whole load.
            if (vfwDevice != string.Empty)
            {
                vfw.VfwDeviceNumber = Convert.ToInt32(vfwDevice);
            }
            if (frameRate != string.Empty)
            {
                vfw.FrameRate = Convert.ToInt32(frameRate);
            }
            if (resolutionX != string.Empty)
            {
                vfw.ResolutionWidth = Convert.ToInt32(resolutionX);
            }
            if (resolutionY != string.Empty)
            {
                vfw.ResolutionHeight = Convert.ToInt32(resolutionY);
            }
            if (viewFinderX != string.Empty)
            {
                vfw.ViewFinderWidth = Convert.ToInt32(viewFinderX);
            }
            if (viewFinderY != string.Empty)
            {
                vfw.ViewFinderHeight = Convert.ToInt32(viewFinderY);
            }
            // ToUpper makes these case-insensitive: "y", "True" and "TRUE" give true, while "yes",
            // "1", empty or missing give false. Unlike the numeric settings, both flags are always
            // assigned.
            if (viewFinderDisplay.ToUpper() == "Y")
            {
                vfw.DisplayViewFinder = true;
            }
            else if (viewFinderDisplay.ToUpper() == "TRUE")
            {
                vfw.DisplayViewFinder = true;
            }
            else
            {
                vfw.DisplayViewFinder = false;
            }
            if (autoReset.ToUpper() == "Y")
            {
                vfw.AutoReset = true;
            }
            else if (autoReset.ToUpper() == "TRUE")
            {
                vfw.AutoReset = true;
            }
            else
            {
                vfw.AutoReset = false;
            }

            return vfw;
        }
        #endregion

        #region Load a Wia from Xml

        /// <summary>
        /// Builds a DriverWia; it accepts only a Camera element and reads no settings.
        /// </summary>
        private static Wia LoadWia(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverWia wia = new DriverWia();

            if (deviceType != ConfigurationController.DEVICETYPE_CAMERA)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            return wia;
        }
        #endregion

        #region Load a DaisyChainedTillDrawer from Xml

        /// <summary>
        /// Builds a DriverDaisyChainedTillDrawer from a TillDrawer element. It reads no settings of
        /// its own; its ParentId attribute, copied to ParentDeviceId by GetConfiguredDevices, links
        /// it to another device.
        /// </summary>
        private static DaisyChainedTillDrawer LoadDaisyChainedTillDrawer(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverDaisyChainedTillDrawer daisyChainedTillDrawer = new DriverDaisyChainedTillDrawer();

            // The parent check runs before the type check, so a misnamed element that also lacks
            // ParentId reports the missing parent first. Only presence is checked here; the value
            // is parsed later.
            if (validate && node.Attributes[ConfigurationController.ATTRIBUTE_PARENTID] == null)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOPARENT.Replace("%1", deviceType));
            }

            if (deviceType != ConfigurationController.DEVICETYPE_TILLDRAWER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            return daisyChainedTillDrawer;
        }
        #endregion

        #region Load a SerialTillDrawer from Xml

        /// <summary>
        /// Builds a DriverSerialTillDrawer from a TillDrawer element. PortName and PopCode are
        /// copied as raw text, empty when missing, with no checks even when validating.
        /// </summary>
        private static SerialTillDrawer LoadSerialTillDrawer(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverSerialTillDrawer serialTillDrawer = new DriverSerialTillDrawer();

            if (deviceType != ConfigurationController.DEVICETYPE_TILLDRAWER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string portName = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_PORTNAME) == null)
            {
                portName = string.Empty;
            }
            else
            {
                portName = node.SelectSingleNode(ConfigurationController.SETTING_PORTNAME).InnerText;
            }

            string popCode = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_POPCODE) == null)
            {
                popCode = string.Empty;
            }
            else
            {
                popCode = node.SelectSingleNode(ConfigurationController.SETTING_POPCODE).InnerText;
            }

            serialTillDrawer.PortName = portName;
            serialTillDrawer.PopCode = popCode;

            return serialTillDrawer;
        }
        #endregion

        #region Load a Nortech from Xml

        /// <summary>
        /// Builds a DriverNortech from a GateController element. PortName and GateList are copied
        /// as text without checks.
        /// </summary>
        private static Nortech LoadNortech(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverNortech nortech = new DriverNortech();

            if (deviceType != ConfigurationController.DEVICETYPE_GATECONTROLLER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string portName = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_PORTNAME) == null)
            {
                portName = string.Empty;
            }
            else
            {
                portName = node.SelectSingleNode(ConfigurationController.SETTING_PORTNAME).InnerText;
            }

            nortech.PortName = portName;

            string gateList = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_GATELIST) == null)
            {
                gateList = string.Empty;
            }
            else
            {
                gateList = node.SelectSingleNode(ConfigurationController.SETTING_GATELIST).InnerText;
            }

            nortech.GateList = gateList;

            // A missing GateOpenTime becomes "0". A present one must be an integer, since
            // Convert.ToInt32 throws otherwise regardless of validate; an empty element also
            // throws, because only a missing element gets the "0" default.
            string gateOpenTime = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_GATEOPENTIME) == null)
            {
                gateOpenTime = "0";
            }
            else
            {
                gateOpenTime = node.SelectSingleNode(ConfigurationController.SETTING_GATEOPENTIME).InnerText;
            }

            nortech.GateOpenTime = Convert.ToInt32(gateOpenTime);


            return nortech;
        }
        #endregion

        #region Load a Ocius from Xml

        /// <summary>
        /// Builds a DriverOcius from a PaymentDevice element. IpAddress and Logfile are copied as
        /// text. IpPort and Timeout must always be present: a missing or empty element leaves an
        /// empty string, and Convert.ToInt32 of an empty string throws a FormatException even with
        /// validate off.
        /// </summary>
        private static Ocius LoadOcius(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverOcius ocius = new DriverOcius();

            if (deviceType != ConfigurationController.DEVICETYPE_PAYMENTDEVICE)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string ipAddress = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_IPADDRESS) == null)
            {
                ipAddress = string.Empty;
            }
            else
            {
                ipAddress = node.SelectSingleNode(ConfigurationController.SETTING_IPADDRESS).InnerText;
            }

            ocius.IpAddress = ipAddress;

            string ipPort = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_IPPORT) == null)
            {
                ipPort = string.Empty;
            }
            else
            {
                ipPort = node.SelectSingleNode(ConfigurationController.SETTING_IPPORT).InnerText;
            }

            // Example: "25000" gives 25000, whereas "25,000" or an empty value throws and ends the
            // whole load.
            ocius.IpPort = Convert.ToInt32(ipPort);

            string timeout = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT) == null)
            {
                timeout = string.Empty;
            }
            else
            {
                timeout = node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT).InnerText;
            }

            ocius.Timeout = Convert.ToInt32(timeout);

            string logFile = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null)
            {
                logFile = string.Empty;
            }
            else
            {
                logFile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;
            }

            // Logfile may be empty; it is not checked.
            ocius.Logfile = logFile;

            return ocius;
        }
        #endregion

        #region Load a SerialPortBarcodeReader from Xml

        /// <summary>
        /// Builds a serial-port barcode reader from a BarcodeScanner element, the same element name
        /// the KeyboardWedge driver uses, so only the Driver attribute decides between them. Its
        /// timing setting is MaxTimeBetweenChars, but its errors reuse the keyboard-wedge messages
        /// that name MaxTimeBetweenKeys.
        /// </summary>
        private static SerialPortBarcodeReader LoadSerialPortBarcodeReader(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            SerialPortBarcodeReader barcodeReader = new DriverSerialPortBarcodeReader();

            int maxKeyMilliseconds = 0;

            if (deviceType != ConfigurationController.DEVICETYPE_BARCODESCANNER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string portName = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_PORTNAME) == null)
            {
                portName = string.Empty;
            }
            else
            {
                portName = node.SelectSingleNode(ConfigurationController.SETTING_PORTNAME).InnerText;
            }

            string terminatingCharacter = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_TERMINATINGCHARACTER) == null)
            {
                terminatingCharacter = string.Empty;
            }
            else
            {
                terminatingCharacter = node.SelectSingleNode(ConfigurationController.SETTING_TERMINATINGCHARACTER).InnerText;
            }

            string maxKeyMillisecondsString = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_MAXTIMEBETWEENCHARS) == null)
            {
                maxKeyMillisecondsString = string.Empty;
            }
            else
            {
                maxKeyMillisecondsString = node.SelectSingleNode(ConfigurationController.SETTING_MAXTIMEBETWEENCHARS).InnerText;
            }

            string serialPortStartSentinel = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_SERIALPORTSTARTSENTINEL) == null)
            {
                serialPortStartSentinel = string.Empty;
            }
            else
            {
                serialPortStartSentinel = node.SelectSingleNode(ConfigurationController.SETTING_SERIALPORTSTARTSENTINEL).InnerText;
            }

            string serialPortEndSentinel = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_SERIALPORTENDSENTINEL) == null)
            {
                serialPortEndSentinel = string.Empty;
            }
            else
            {
                serialPortEndSentinel = node.SelectSingleNode(ConfigurationController.SETTING_SERIALPORTENDSENTINEL).InnerText;
            }

            string scannerNumberSeparator = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_SCANNERNUMBER_SEP) == null)
            {
                scannerNumberSeparator = string.Empty;
            }
            else
            {
                scannerNumberSeparator = node.SelectSingleNode(ConfigurationController.SETTING_SCANNERNUMBER_SEP).InnerText;
            }

            string scannerNumber = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_SCANNERNUMBER) == null)
            {
                scannerNumber = string.Empty;
            }
            else
            {
                scannerNumber = node.SelectSingleNode(ConfigurationController.SETTING_SCANNERNUMBER).InnerText;
            }

            // IsMemberNo is true only for text that bool.TryParse reads as true, in any letter
            // case; missing, empty, "Y" or "1" all give false.
            string isMemberNo = string.Empty;
            bool isMember = false;
            if (node.SelectSingleNode(ConfigurationController.SETTING_ISMEMBERNO) == null)
            {
                isMemberNo = string.Empty;
            }
            else
            {
                isMemberNo = node.SelectSingleNode(ConfigurationController.SETTING_ISMEMBERNO).InnerText;                
            }

            if (!bool.TryParse(isMemberNo, out isMember))
            {
                isMember = false;
            }

            // Same rules as the keyboard wedge: required and above zero when validating, and 0
            // when unparsable otherwise. Example: "30" gives 30, while "0" fails validation.
            if (validate && maxKeyMillisecondsString == string.Empty)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMAXTIMEBETWEENKEYS);
            }

            try
            {
                maxKeyMilliseconds = Convert.ToInt32(maxKeyMillisecondsString);
            }
            catch
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMAXTIMEBETWEENKEYS1);
                }
            }

            if (maxKeyMilliseconds <= 0)
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("'MaxTimeBetweenKeys' must be greater than zero");
                }
            }

            // PortName, TerminatingCharacter, the sentinels and the scanner number fields are not
            // checked even when validating, so an empty PortName passes.
            barcodeReader.PortName = portName;
            barcodeReader.TerminatingCharacter = terminatingCharacter;
            barcodeReader.MaxTimeBetweenChars = maxKeyMilliseconds;
            barcodeReader.SerialPortStartSentinel = serialPortStartSentinel;
            barcodeReader.SerialPortEndSentinel = serialPortEndSentinel;
            barcodeReader.ScannerNumberSeparator = scannerNumberSeparator;
            barcodeReader.ScannerNumber = scannerNumber;
            barcodeReader.IsMemberNo = isMember;

            return barcodeReader;
        }
        #endregion

        #region Load a Gantner from Xml

        /// <summary>
        /// Builds a DriverGantner from a Gantner element. IpAddress and a whole-number Port are
        /// required under validation; without validation a bad Port leaves 0. Password is copied as
        /// text, and each of the four display texts replaces the driver's own value only when
        /// non-empty.
        /// </summary>
        private static DriverGantner loadGantner(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverGantner gantner = new DriverGantner();

            int port = 0;

            if (deviceType != ConfigurationController.DEVICETYPE_GANTNER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string portString = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_PORT) == null)
            {
                portString = string.Empty;
            }
            else
            {
                portString = node.SelectSingleNode(ConfigurationController.SETTING_PORT).InnerText;
            }

            string ipAddress = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_IPADDRESS) == null)
            {
                ipAddress = string.Empty;
            }
            else
            {
                ipAddress = node.SelectSingleNode(ConfigurationController.SETTING_IPADDRESS).InnerText;
            }

            string password = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_PASSWORD) == null)
            {
                password = string.Empty;
            }
            else
            {
                password = node.SelectSingleNode(ConfigurationController.SETTING_PASSWORD).InnerText;
            }

            string textLockerInUseString = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_TEXTLOCKERINUSE) == null)
            {
                textLockerInUseString = string.Empty;
            }
            else
            {
                textLockerInUseString = node.SelectSingleNode(ConfigurationController.SETTING_TEXTLOCKERINUSE).InnerText;
            }

            string textAccessDeniedString = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_TEXTACCESSDENIED) == null)
            {
                textAccessDeniedString = string.Empty;
            }
            else
            {
                textAccessDeniedString = node.SelectSingleNode(ConfigurationController.SETTING_TEXTACCESSDENIED).InnerText;
            }

            string textEntryAllowedString = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_TEXTENTRYALLOWED) == null)
            {
                textEntryAllowedString = string.Empty;
            }
            else
            {
                textEntryAllowedString = node.SelectSingleNode(ConfigurationController.SETTING_TEXTENTRYALLOWED).InnerText;
            }

            string textExitAllowedString = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_TEXTEXITALLOWED) == null)
            {
                textExitAllowedString = string.Empty;
            }
            else
            {
                textExitAllowedString = node.SelectSingleNode(ConfigurationController.SETTING_TEXTEXITALLOWED).InnerText;
            }

            if (string.IsNullOrEmpty(ipAddress))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("'IpAddress' must be provided");
                }
            }
            // TryParse writes 0 on failure, so "80a" with validate off gives port 0. The address
            // is checked before the port.
            if (string.IsNullOrEmpty(portString) || !int.TryParse(portString, out port))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Valid 'Port' must be provided");
                } 
            }            

            gantner.Port = port;
            gantner.IpAddress = ipAddress;
            gantner.Password = password;

            // Empty or missing texts leave the driver's own values in place rather than blanking
            // them.
            if (textAccessDeniedString != string.Empty)
            {
                gantner.TextAccessDenied = textAccessDeniedString;
            }

            if (textEntryAllowedString != string.Empty)
            {
                gantner.TextEntryAllowed = textEntryAllowedString;
            }

            if (textLockerInUseString != string.Empty)
            {
                gantner.TextLockerInUse = textLockerInUseString;
            }

            if (textExitAllowedString != string.Empty)
            {
                gantner.TextExitAllowed = textExitAllowedString;
            }

            return gantner;
        }

       
        #endregion

        #region Load a Noire from Xml

        /// <summary>
        /// Builds a DriverNoire from a Noire element. TerminalId, TerminalIpAddress, LoginName and
        /// Password are required under validation. TDMSIpAddressPort and Timeout are optional but
        /// must be integers when given; TDMSIpAddress and Logfile are copied unchecked.
        /// </summary>
        private static DriverNoire loadNoire(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverNoire noire = new DriverNoire();

            string terminalId = string.Empty;
            string terminalIpAddress = string.Empty;
            string TDMSIpAddress = string.Empty;
            string TDMSIpAddressPort = string.Empty;
            string timeout = string.Empty;
            string logFile = string.Empty;
            string loginName = string.Empty;
            string password = string.Empty;

            if (deviceType != ConfigurationController.DEVICETYPE_NOIRE)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            if (node.SelectSingleNode(ConfigurationController.SETTING_TerminalId) == null)
            {
                terminalId = string.Empty;
            }
            else
            {
                terminalId = node.SelectSingleNode(ConfigurationController.SETTING_TerminalId).InnerText;
            }

            if (node.SelectSingleNode(ConfigurationController.SETTING_TerminalIpAddress) == null)
            {
                terminalIpAddress = string.Empty;
            }
            else
            {
                terminalIpAddress = node.SelectSingleNode(ConfigurationController.SETTING_TerminalIpAddress).InnerText;
            }


            if (node.SelectSingleNode(ConfigurationController.SETTING_TDMSIpAddress) == null)
            {
                TDMSIpAddress = string.Empty;
            }
            else
            {
                TDMSIpAddress = node.SelectSingleNode(ConfigurationController.SETTING_TDMSIpAddress).InnerText;
            }

            if (node.SelectSingleNode(ConfigurationController.SETTING_TDMSIpAddressPort) == null)
            {
                TDMSIpAddressPort = string.Empty;
            }
            else
            {
                TDMSIpAddressPort = node.SelectSingleNode(ConfigurationController.SETTING_TDMSIpAddressPort).InnerText;
            }

            if (node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT) == null)
            {
                timeout = string.Empty;
            }
            else
            {
                timeout = node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT).InnerText;
            }

            if (node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null)
            {
                logFile = string.Empty;
            }
            else
            {
                logFile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;
            }

            if (node.SelectSingleNode(ConfigurationController.SETTING_LOGINNAME) == null)
            {
                loginName = string.Empty;
            }
            else
            {
                loginName = node.SelectSingleNode(ConfigurationController.SETTING_LOGINNAME).InnerText;
            }

            if (node.SelectSingleNode(ConfigurationController.SETTING_PASSWORD) == null)
            {
                password = string.Empty;
            }
            else
            {
                password = node.SelectSingleNode(ConfigurationController.SETTING_PASSWORD).InnerText;
            }

            if (string.IsNullOrEmpty(terminalId))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Noire - 'TerminalId' must be provided");
                }
            }
            if (string.IsNullOrEmpty(terminalIpAddress))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Noire - TerminalIpAddress must be provided");
                }
            }
            // An empty port keeps 0. Non-numeric text throws when validating; otherwise TryParse
            // has already set 0. Example: "9000" gives 9000, and "x" gives 0 when unvalidated.
            int ptdmsPort = 0;
            if (!string.IsNullOrEmpty(TDMSIpAddressPort) && !int.TryParse(TDMSIpAddressPort, out ptdmsPort))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Noire - TDMSPort must be numeric");
                }    
            }

            // Timeout follows the same rule as the port: empty keeps 0, and non-numeric text
            // throws when validating or becomes 0 otherwise.
            int ptimeout = 0;
            if (!string.IsNullOrEmpty(timeout) && !int.TryParse(timeout, out ptimeout))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Noire - Timeout must be numeric");
                }
            }

            if (string.IsNullOrEmpty(loginName))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Noire - LoginName must be provided");
                }
            }
            if (string.IsNullOrEmpty(password))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Noire - Password must be provided");
                }
            }

            // Every value is assigned, so absent numeric settings become 0 rather than keeping
            // driver defaults.
            noire.TerminalId = terminalId;
            noire.TerminalIpAddress = terminalIpAddress;
            noire.TDMSIpAddress = TDMSIpAddress;
            noire.TDMSIpAddressPort = ptdmsPort;
            noire.Timeout = ptimeout;
            noire.Logfile = logFile;
            noire.LoginName = loginName;
            noire.Password = password;

            return noire;
        }
        #endregion

        #region Load a moneris from xml
        
        /// <summary>
        /// Loads the moneris settings from the Xml nodes
        /// </summary>
        /// <param name="node">Xml node that has definition of the settings for the Moneris Pinpad</param>
        /// <param name="validate">Wwhether to validate properties when loading</param>
        /// <returns>The settings for the Moneris Pinpad</returns>
        private static DriverMoneris loadMoneris(XmlNode node, bool validate)
        {


            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;


            DriverMoneris moneris = new DriverMoneris();

            // The element must be named Moneris; the cloud variant requires MonerisCloud, so one
            // element cannot serve both drivers.
            if (deviceType != ConfigurationController.DEVICETYPE_MONERIS)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string host = string.Empty;
            string sComPort = string.Empty;
            string sCommandTimeout = string.Empty;
            string sPromptTimeout = string.Empty;
            string sLogfile = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_Host) == null)
            {
                host = string.Empty;
            }
            else
            {
                host = node.SelectSingleNode(ConfigurationController.SETTING_Host).InnerText;
            }

            if (node.SelectSingleNode(ConfigurationController.SETTING_ComPort) == null)
            {
                sComPort = string.Empty;
            }
            else
            {
                sComPort = node.SelectSingleNode(ConfigurationController.SETTING_ComPort).InnerText;
            }

            if (node.SelectSingleNode(ConfigurationController.SETTING_CommandTimeout) == null)
            {
                sCommandTimeout = string.Empty;
            }
            else
            {
                sCommandTimeout = node.SelectSingleNode(ConfigurationController.SETTING_CommandTimeout).InnerText;
            }

            if (node.SelectSingleNode(ConfigurationController.SETTING_PromptTimeout) == null)
            {
                sPromptTimeout = string.Empty;
            }
            else
            {
                sPromptTimeout = node.SelectSingleNode(ConfigurationController.SETTING_PromptTimeout).InnerText;
            }

            if (node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null)
            {
                sLogfile = string.Empty;
            }
            else
            {
                sLogfile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;
            }

            // Host and COMPort are required when validating; COMPort is kept as text, not parsed.
            if (string.IsNullOrEmpty(host))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Moneris - 'Host' must be provided");
                }

            }
            if (string.IsNullOrEmpty(sComPort))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Moneris - ComPort must be provided");
                }

            }
            // -1 marks a timeout that was not given: empty text leaves -1, and the driver keeps
            // its own value. A value is applied only when above -1, so "0" is applied and "-5" is
            // ignored. With validation off, non-numeric text gets 0 from TryParse and is then
            // applied as 0.
            int iCommandTimeout = -1;
            if (!string.IsNullOrEmpty(sCommandTimeout) && !int.TryParse(sCommandTimeout, out iCommandTimeout))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Moneris - CommandTimeout must be integer");
                }
            }
            int iPromptTimeout = -1;
            if (!string.IsNullOrEmpty(sPromptTimeout) && !int.TryParse(sPromptTimeout, out iPromptTimeout))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Moneris - PromptTimeout must be integer");
                }
            }


            moneris.Host = host;
            moneris.COMPort = sComPort;
            if (iCommandTimeout > -1)
            {
                moneris.CommandTimeout = iCommandTimeout;
            }
            if (iPromptTimeout > -1)
            {
                moneris.PromptTimeout = iPromptTimeout;
            }

            // Logfile is assigned even when empty, replacing any driver default.
            moneris.Logfile = sLogfile;
            return moneris;
        }
        #endregion

        #region Load a MonerisCloud from Xml

        /// <summary>
        /// Loads the moneris cloud settings from the Xml nodes
        /// </summary>
        /// <param name="node">Xml node that has definition of the settings for the Moneris Cloud Pinpad</param>
        /// <param name="validate">Wwhether to validate properties when loading</param>
        /// <returns>The settings for the Moneris Pinpad</returns>
        private static DriverMonerisCloud LoadMonerisCloud(XmlNode node, bool validate)
        {


            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;


            DriverMonerisCloud monerisCloud = new DriverMonerisCloud();

            // The element must be named MonerisCloud; a Moneris element with this driver fails
            // with a mismatch error in every mode.
            if (deviceType != ConfigurationController.DEVICETYPE_MONERISCLOUD)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            // GetSetting gives empty text for missing elements. The terminal id is read from the
            // TerminalId element, the same name Noire uses.
            string gatewayUrl = GetSetting(node, ConfigurationController.SETTING_GatewayUrl);
            string spedpayTerminalId = GetSetting(node, ConfigurationController.SETTING_TERMINAL_ID);
            string sPollingInterval = GetSetting(node, ConfigurationController.SETTING_POLLING_INTERVAL);
            string sRequestTimeout = GetSetting(node, ConfigurationController.SETTING_REQUEST_TIMEOUT);
            string sLogfile = GetSetting(node, ConfigurationController.SETTING_LOGFILE);

            if (string.IsNullOrEmpty(gatewayUrl))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Moneris Cloud - GatewayUrl must be provided");
                }

            }

            if (string.IsNullOrEmpty(spedpayTerminalId))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Moneris Cloud - TerminalId must be provided");
                }
            }

            // -1 again marks a value that was not given. When validating, the interval must be an
            // integer below 2000: 1500 passes, 2000 fails. Negative values pass validation but are
            // not applied, since only values above -1 are assigned.
            int iPollingInterval = -1;
            if (!string.IsNullOrEmpty(sPollingInterval) && !int.TryParse(sPollingInterval, out iPollingInterval))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Moneris Cloud - PollingInterval must be integer");
                }
            }

            // For empty text this check sees -1, and for unparsable text with validation off it
            // sees 0, so it never fires in those cases.
            if (iPollingInterval >= 2000)
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Moneris Cloud - PollingInterval must be less than 2000");
                }
            }

            // RequestTimeout has no upper limit; the same -1 rule decides whether it is assigned.
            int iRequestTimeout = -1;
            if (!string.IsNullOrEmpty(sRequestTimeout) && !int.TryParse(sRequestTimeout, out iRequestTimeout))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Moneris Cloud - RequestTimeout must be integer");
                }
            }

            monerisCloud.GatewayUrl = gatewayUrl;
            monerisCloud.TerminalId = spedpayTerminalId;
            if (iPollingInterval > -1)
            {
                monerisCloud.PollingInterval = iPollingInterval;
            }

            if (iRequestTimeout > -1)
            {
                monerisCloud.RequestTimeout = iRequestTimeout;
            }
            
            monerisCloud.Logfile = sLogfile;
            return monerisCloud;
        }
        #endregion

        #region Load a Paxton from Xml

        /// <summary>
        /// Builds a DriverPaxton from a Paxton element. Host, an integer Port, LoginName and
        /// Password are required under validation. GateOpenTime is optional, and only a positive
        /// value is applied.
        /// </summary>
        private static Paxton LoadPaxton(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverPaxton paxton = new DriverPaxton();

            if (deviceType != ConfigurationController.DEVICETYPE_PAXTON)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string host = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_Host) == null)
            {
                host = string.Empty;
            }
            else
            {
                host = node.SelectSingleNode(ConfigurationController.SETTING_Host).InnerText;
            }

            string sPort = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_PORT) == null)
            {
                sPort = string.Empty;
            }
            else
            {
                sPort = node.SelectSingleNode(ConfigurationController.SETTING_PORT).InnerText;
            }

            string loginName = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_LOGINNAME) == null)
            {
                loginName = string.Empty;
            }
            else
            {
                loginName = node.SelectSingleNode(ConfigurationController.SETTING_LOGINNAME).InnerText;
            }

            string password = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_PASSWORD) == null)
            {
                password = string.Empty;
            }
            else
            {
                password = node.SelectSingleNode(ConfigurationController.SETTING_PASSWORD).InnerText;
            }

            string paxtonGateList = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_GATELIST) == null)
            {
                paxtonGateList = string.Empty;
            }
            else
            {
                paxtonGateList = node.SelectSingleNode(ConfigurationController.SETTING_GATELIST).InnerText;
            }

            string sGateOpenTime = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_GATEOPENTIME) == null)
            {
                sGateOpenTime = "0";
            }
            else
            {
                sGateOpenTime = node.SelectSingleNode(ConfigurationController.SETTING_GATEOPENTIME).InnerText;
            }

            string sLogfile = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null)
            {
                sLogfile = string.Empty;
            }
            else
            {
                sLogfile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;
            }


            // Logfile is set before validation; if a check below throws, the whole object is
            // discarded.
            paxton.Logfile = sLogfile;

            if (string.IsNullOrEmpty(host))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Paxton - 'Host' must be provided");
                }
                
            }
            // With validation off, a missing or non-numeric Port leaves 0, because TryParse writes
            // 0 on failure.
            int iport = 0;
            if (string.IsNullOrEmpty(sPort) || !int.TryParse(sPort, out iport))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Paxton - 'Port' must be Numeric");
                }
            }
            if (string.IsNullOrEmpty(loginName))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Paxton - 'LoginName' must be provided");
                }
            }
            if (string.IsNullOrEmpty(password))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Paxton - 'Password' must be provided");
                }
            }
            // A missing GateOpenTime became "0" above, which parses to 0 and is then not applied,
            // so the driver keeps its default. For example "5" sets 5, while "0" or "-2" leave the
            // default.
            int iGateOpenTime = 0;
            if (!string.IsNullOrEmpty(sGateOpenTime) && !int.TryParse(sGateOpenTime, out iGateOpenTime))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Paxton - 'GateOpenTime' must be Numeric");
                }
            }

            paxton.Host = host;
            paxton.Port = iport;
            paxton.LoginName = loginName;
            paxton.Password = password;

            if (iGateOpenTime > 0)
            {
                paxton.GateOpenTime = iGateOpenTime;
            }

            return paxton;
        }

        #endregion

        #region Load a CapitaPinpad from Xml

        /// <summary>
        /// Builds a DriverCapitaPinpad from a CapitaPinpad element. SmartGatewayServiceUrl,
        /// SmartClientAddress and a numeric SmartClientPort are required under validation; Logfile
        /// is optional text.
        /// </summary>
        private static CapitaPinpad LoadCapitaPinpad(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverCapitaPinpad capitaPinpad = new DriverCapitaPinpad();

            if (deviceType != ConfigurationController.DEVICETYPE_CAPITAPINPAD)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string smartGatewayServiceUrl = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_SMARTGATEWAYSERVICEURL) == null)
            {
                smartGatewayServiceUrl = string.Empty;
            }
            else
            {
                smartGatewayServiceUrl = node.SelectSingleNode(ConfigurationController.SETTING_SMARTGATEWAYSERVICEURL).InnerText;
            }

            string smartClientAddress = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_SMARTCLIENTADDRESS) == null)
            {
                smartClientAddress = string.Empty;
            }
            else
            {
                smartClientAddress = node.SelectSingleNode(ConfigurationController.SETTING_SMARTCLIENTADDRESS).InnerText;
            }

            string sSmartClientPort = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_SMARTCLIENTPORT) == null)
            {
                sSmartClientPort = string.Empty;
            }
            else
            {
                sSmartClientPort = node.SelectSingleNode(ConfigurationController.SETTING_SMARTCLIENTPORT).InnerText;
            }

            string sLogfile = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null)
            {
                sLogfile = string.Empty;
            }
            else
            {
                sLogfile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;
            }


            if (string.IsNullOrEmpty(smartGatewayServiceUrl))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("CapitaPinpad - 'SmartGatewayServiceUrl' must be provided");
                }

            }
            if (string.IsNullOrEmpty(smartClientAddress))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("CapitaPinpad - 'SmartClientAddress' must be provided");
                }

            }
            // An empty or non-numeric port fails validation; unvalidated, it leaves 0.
            int iSmartClientPort = 0;
            if (string.IsNullOrEmpty(sSmartClientPort) || !int.TryParse(sSmartClientPort, out iSmartClientPort))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("CapitaPinpad - 'SmartClientPort' must be Numeric");
                }
            }

            capitaPinpad.SmartGatewayServiceUrl = smartGatewayServiceUrl;
            capitaPinpad.SmartClientAddress = smartClientAddress;
            capitaPinpad.Logfile = sLogfile;
            // The port is applied only when positive: "8080" sets 8080, while 0, negatives, or
            // unparsable text with validation off keep the driver's default.
            if (iSmartClientPort > 0)
            {
                capitaPinpad.SmartClientPort = iSmartClientPort;
            }

            return capitaPinpad;
        }

        #endregion

        #region Load an APGUSBTillDrawer from Xml

        /// <summary>
        /// Builds a DriverAPGUSBTillDrawer; it accepts only an APGUSBTillDrawer element and reads
        /// no settings, so the validate flag changes nothing here.
        /// </summary>
        private static APGUSBTillDrawer LoadAPGUSBTillDrawer(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverAPGUSBTillDrawer driver = new DriverAPGUSBTillDrawer();

            if (deviceType != ConfigurationController.DEVICETYPE_APGUSBTILLDRAWER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            return driver;
        }

        #endregion

        #region Load a GlobalPaymentsPinpad from Xml

        /// <summary>
        /// Builds a DriverGlobalPaymentsPinpad from a GlobalPaymentsPinpad element. GatewayUrl is
        /// required under validation and is checked before the other settings are read. Timeout has
        /// no default: missing or empty text reaches Convert.ToInt32 as an empty string and throws,
        /// so the element must hold an integer in every mode.
        /// </summary>
        private static GlobalPaymentsPinpad LoadGlobalPaymentsPinpad(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverGlobalPaymentsPinpad driver = new DriverGlobalPaymentsPinpad();

            if (deviceType != ConfigurationController.DEVICETYPE_GLOBALPAYMENTSPINPAD)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string gatewayUrl = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_GatewayUrl) == null)
            {
                gatewayUrl = string.Empty;
            }
            else
            {
                gatewayUrl = node.SelectSingleNode(ConfigurationController.SETTING_GatewayUrl).InnerText;
            }

            if (string.IsNullOrEmpty(gatewayUrl))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("GlobalPaymentsPinPad - 'GatewayUrl' must be provided");
                }

            }

            string logFile = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null)
            {
                logFile = string.Empty;
            }
            else
            {
                logFile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;
            }

            string sTimeout = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT) == null)
            {
                sTimeout = string.Empty;
            }
            else
            {
                sTimeout = node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT).InnerText;
            }

            // Example: "60" gives 60, whereas "sixty" or an empty element ends the whole load with
            // a FormatException message.
            driver.Timeout = Convert.ToInt32(sTimeout);
            driver.GatewayUrl = gatewayUrl;
            driver.Logfile = logFile;

            return driver;
        }

        #endregion

        #region Load a GateKicker from Xml
        
        /// <summary>
        /// Builds a DriverGateKicker from a GateKicker element. PortName and GateNumber are
        /// required when validating; GateNumber is kept as text, so values such as "2" or "A" pass
        /// unchanged.
        /// </summary>
        private static GateKicker LoadGateKicker(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverGateKicker gateKicker = new DriverGateKicker();

            if (deviceType != ConfigurationController.DEVICETYPE_GATEKICKER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string portName = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_PORTNAME) == null)
            {
                portName = string.Empty;
            }
            else
            {
                portName = node.SelectSingleNode(ConfigurationController.SETTING_PORTNAME).InnerText;
            }

            if (string.IsNullOrEmpty(portName))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("GateKicker - 'PortName' must be provided");
                }
            }

            string gateNumber = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_GATENUMBER) == null)
            {
                gateNumber = string.Empty;
            }
            else
            {
                gateNumber = node.SelectSingleNode(ConfigurationController.SETTING_GATENUMBER).InnerText;
            }

            if (string.IsNullOrEmpty(gateNumber))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("GateKicker - 'GateNumber' must be provided");
                }
            }

            gateKicker.PortName = portName;
            gateKicker.GateNumber = gateNumber;

            return gateKicker;
        }
        #endregion 

        #region Load a GateKickerMulti from Xml
        
        /// <summary>
        /// Builds a DriverGateKickerMulti from a GateKickerMulti element. It reads only PortName,
        /// required under validation, and its error message uses the GateKicker prefix.
        /// </summary>
        private static GateKickerMulti LoadGateKickerMulti(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverGateKickerMulti gateKicker = new DriverGateKickerMulti();

            if (deviceType != ConfigurationController.DEVICETYPE_GATEKICKERMULTI)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string portName = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_PORTNAME) == null)
            {
                portName = string.Empty;
            }
            else
            {
                portName = node.SelectSingleNode(ConfigurationController.SETTING_PORTNAME).InnerText;
            }

            if (string.IsNullOrEmpty(portName))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("GateKicker - 'PortName' must be provided");
                }
            }

            gateKicker.PortName = portName;

            return gateKicker;
        }
        #endregion

        #region Load a ChasePinpad from Xml

        /// <summary>
        /// Builds a DriverChasePinpad from a ChasePinpad element by the same rules as LoadOcius.
        /// IpPort and Timeout must hold integers in every mode, since missing or empty text reaches
        /// Convert.ToInt32 as an empty string and throws.
        /// </summary>
        private static ChasePinpad LoadChasePinpad(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverChasePinpad chasePinpad = new DriverChasePinpad();

            if (deviceType != ConfigurationController.DEVICETYPE_CHASEPINPAD)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string ipAddress = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_IPADDRESS) == null)
            {
                ipAddress = string.Empty;
            }
            else
            {
                ipAddress = node.SelectSingleNode(ConfigurationController.SETTING_IPADDRESS).InnerText;
            }
            chasePinpad.IpAddress = ipAddress;

            string ipPort = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_IPPORT) == null)
            {
                ipPort = string.Empty;
            }
            else
            {
                ipPort = node.SelectSingleNode(ConfigurationController.SETTING_IPPORT).InnerText;
            }
            chasePinpad.IpPort = Convert.ToInt32(ipPort);

            string timeout = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT) == null)
            {
                timeout = string.Empty;
            }
            else
            {
                timeout = node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT).InnerText;
            }
            chasePinpad.Timeout = Convert.ToInt32(timeout);

            string logFile = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null)
            {
                logFile = string.Empty;
            }
            else
            {
                logFile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;
            }
            chasePinpad.Logfile = logFile;

            return chasePinpad;
        }

        #endregion

        #region Load a DirectShow from Xml

        /// <summary>
        /// Builds a DriverDirectShow from a Camera element, the same element name the VFW, WIA and
        /// PhotoSelector drivers use. Each numeric setting is applied only when non-empty, but
        /// non-numeric text throws in every mode.
        /// </summary>
        private static DirectShow LoadDirectShow(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverDirectShow driverDirectShow = new DriverDirectShow();

            if (deviceType != ConfigurationController.DEVICETYPE_CAMERA)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string videoDevice = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_VIDEODEVICE) == null)
            {
                videoDevice = string.Empty;
            }
            else
            {
                videoDevice = node.SelectSingleNode(ConfigurationController.SETTING_VIDEODEVICE).InnerText;
            }

            string sBitsPerPixel = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_VideoBitsPerPixel) == null)
            {
                sBitsPerPixel = string.Empty;
            }
            else
            {
                sBitsPerPixel = node.SelectSingleNode(ConfigurationController.SETTING_VideoBitsPerPixel).InnerText;
            }

            string resolutionX = node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONX) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONX).InnerText;
            string resolutionY = node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONY) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONY).InnerText;

            if (videoDevice != string.Empty)
            {
                driverDirectShow.VideoDeviceNumber = Convert.ToInt32(videoDevice);
            }
            if (resolutionX != string.Empty)
            {
                driverDirectShow.ResolutionWidth = Convert.ToInt32(resolutionX);
            }
            if (resolutionY != string.Empty)
            {
                driverDirectShow.ResolutionHeight = Convert.ToInt32(resolutionY);
            }
            // Bits per pixel is converted to a 16-bit integer, so "24" gives 24 while values
            // outside -32768 to 32767 throw an OverflowException.
            if (sBitsPerPixel != string.Empty)
            {
                driverDirectShow.VideoBitsPerPixel = Convert.ToInt16(sBitsPerPixel);
            }

            return driverDirectShow;
        }
        #endregion

        #region Load a DocumentScanner from Xml

        /// <summary>
        /// Builds a DriverDocumentScanner from a DocumentScanner element. It reads the same four
        /// settings as LoadDirectShow under the same rules: apply when non-empty, throw on
        /// non-numeric text.
        /// </summary>
        private static DriverDocumentScanner LoadDocumentScanner(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverDocumentScanner driver = new DriverDocumentScanner();

            if (deviceType != ConfigurationController.DEVICETYPE_DocumentScanner)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string videoDevice = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_VIDEODEVICE) == null)
            {
                videoDevice = string.Empty;
            }
            else
            {
                videoDevice = node.SelectSingleNode(ConfigurationController.SETTING_VIDEODEVICE).InnerText;
            }

            string sBitsPerPixel = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_VideoBitsPerPixel) == null)
            {
                sBitsPerPixel = string.Empty;
            }
            else
            {
                sBitsPerPixel = node.SelectSingleNode(ConfigurationController.SETTING_VideoBitsPerPixel).InnerText;
            }

            string resolutionX = node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONX) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONX).InnerText;
            string resolutionY = node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONY) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_RESOLUTIONY).InnerText;

            if (videoDevice != string.Empty)
            {
                driver.VideoDeviceNumber = Convert.ToInt32(videoDevice);
            }
            if (resolutionX != string.Empty)
            {
                driver.ResolutionWidth = Convert.ToInt32(resolutionX);
            }
            if (resolutionY != string.Empty)
            {
                driver.ResolutionHeight = Convert.ToInt32(resolutionY);
            }
            if (sBitsPerPixel != string.Empty)
            {
                driver.VideoBitsPerPixel = Convert.ToInt16(sBitsPerPixel);
            }

            return driver;
        }
        #endregion

        #region Load a PaymentExpressPinpad from Xml

        /// <summary>
        /// Builds a DriverPaymentExpressPinpad from a PaymentExpressPinpad element. GatewayUrl is
        /// required under validation; Timeout never throws here.
        /// </summary>
        private static DriverPaymentExpressPinpad LoadPaymentExpressPinpad(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverPaymentExpressPinpad driver = new DriverPaymentExpressPinpad();

            if (deviceType != ConfigurationController.DEVICETYPE_PaymentExpressPinpad)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string gatewayUrl = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_GatewayUrl) == null)
            {
                gatewayUrl = string.Empty;
            }
            else
            {
                gatewayUrl = node.SelectSingleNode(ConfigurationController.SETTING_GatewayUrl).InnerText;
            }

            if (string.IsNullOrEmpty(gatewayUrl))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("PaymentExpressPinPad - 'GatewayUrl' must be provided");
                }

            }

            string sTimeout = string.Empty;
            int iTimeout = 0;
            if (node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT) == null)
            {
                sTimeout = string.Empty;
            }
            else
            {
                sTimeout = node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT).InnerText;
            }

            // Timeout ends as the parsed value or 0: TryParse writes 0 on failure, and missing
            // text leaves the initial 0. So "45" gives 45 and "forty" gives 0. The timeout is
            // always assigned, replacing any driver default.
            if (Utility.ContainsData(sTimeout) && !int.TryParse(sTimeout, out iTimeout))
            {
                iTimeout = 0;
            }

            driver.Timeout = iTimeout;

            string logFile = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null)
            {
                logFile = string.Empty;
            }
            else
            {
                logFile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;
            }

            driver.GatewayUrl = gatewayUrl;
            driver.Logfile = logFile;
            
            return driver;
        }

        #endregion

        #region Load a OciusWindowless from Xml

        /// <summary>
        /// Builds an OciusWindowless from an OciusWindowless element. All settings are copied onto
        /// the driver first. Validation then checks ReceiptFolder, IpAddress, IpPort, ReceiptName
        /// and PrinterName in that order, so the first failure in that list is the one reported.
        /// </summary>
        private static OciusWindowless LoadOciusWindowLess(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            OciusWindowless ocius = new DriverOciusWindowless();

            if (deviceType != ConfigurationController.DEVICETYPE_OCIUSWINDOWLESS)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string ipAddress = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_IPADDRESS) == null)
            {
                ipAddress = string.Empty;
            }
            else
            {
                ipAddress = node.SelectSingleNode(ConfigurationController.SETTING_IPADDRESS).InnerText;
            }
            ocius.IpAddress = ipAddress;

            string sIpPort = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_IPPORT) == null)
            {
                sIpPort = string.Empty;
            }
            else
            {
                sIpPort = node.SelectSingleNode(ConfigurationController.SETTING_IPPORT).InnerText;
            }
            int iIpPort = 0;
            // IpPort and Timeout are assigned only when their text parses, so missing or bad
            // values leave the driver's own values.
            if (int.TryParse(sIpPort, out iIpPort))
            {
                ocius.IpPort = iIpPort;
            }

            string sTimeOut = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT) == null)
            {
                sTimeOut = string.Empty;
            }
            else
            {
                sTimeOut = node.SelectSingleNode(ConfigurationController.SETTING_TIMEOUT).InnerText;
            }
            int iTimeout = 0;
            if (int.TryParse(sTimeOut, out iTimeout))
            {
                ocius.Timeout = iTimeout;
            }

            string logFile = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null)
            {
                logFile = string.Empty;
            }
            else
            {
                logFile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;
            }
            ocius.Logfile = logFile;

            string receiptFolder = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_RECEIPT_FOLDER) == null)
            {
                receiptFolder = string.Empty;
            }
            else
            {
                receiptFolder = node.SelectSingleNode(ConfigurationController.SETTING_RECEIPT_FOLDER).InnerText;
            }
            ocius.ReceiptFolder = receiptFolder;

            string receiptName = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_RECEIPT_NAME) == null)
            {
                receiptName = string.Empty;
            }
            else
            {
                receiptName = node.SelectSingleNode(ConfigurationController.SETTING_RECEIPT_NAME).InnerText;
            }            
            ocius.ReceiptName = receiptName;

            string printerName = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_PRINTER_NAME) == null)
            {
                printerName = string.Empty;
            }
            else
            {
                printerName = node.SelectSingleNode(ConfigurationController.SETTING_PRINTER_NAME).InnerText;
            }
            ocius.PrinterName = printerName;

            
            // Under validation every one of these five values is required, though IpAddress and
            // the receipt and printer names are tested by reading them back from the driver
            // object.
            if (string.IsNullOrEmpty(receiptFolder))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Ocius - 'ReceiptFolder' must be provided");
                }

            }

            if (string.IsNullOrEmpty(ocius.IpAddress))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Ocius - 'IpAddress' must be provided");
                }

            }

            // This reads the property back rather than the parsed local, so when parsing failed
            // the driver's existing value decides the outcome; a port of 0 or below fails under
            // validation.
            if (ocius.IpPort <= 0)
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Ocius - 'IpPort' must be provided");
                }

            }

            if (string.IsNullOrEmpty(ocius.ReceiptName))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Ocius - 'ReceiptName' must be provided");
                }

            }

            if (string.IsNullOrEmpty(ocius.PrinterName))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Ocius - 'PrinterName' must be provided");
                }

            }

            return ocius;
        }
        #endregion

        #region Load the Bar Tender from Xml

        /// <summary>
        /// Builds a DriverBarTender from a BarTender element. Directory is required under
        /// validation and is checked only for emptiness, not for whether the folder exists.
        /// </summary>
        private static BarTender LoadBarTender(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverBarTender driver = new DriverBarTender();

            if (deviceType != ConfigurationController.DEVICETYPE_BARTENDER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string directory = node.SelectSingleNode(ConfigurationController.SETTING_DIRECTORY) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_DIRECTORY).InnerText;
            if (validate && directory == string.Empty)
            {
                throw new Configuration.ConfigurationException("Bar Tender Printer - 'Directory is required'");
                
            }

            driver.Directory = directory;
            
            return driver;
        }
        #endregion

        #region Load a GlobalPaymentsUKPinpad from Xml

        /// <summary>
        /// Builds a DriverGlobalPaymentsUKPinpad from a GlobalPaymentsUKPinpad element. It reads
        /// the port from IpPort, plus an optional Logfile. Under validation, an empty port and a
        /// non-integer port give different messages; with validation off a bad port becomes 0,
        /// because TryParse writes 0 on failure.
        /// </summary>
        private static GlobalPaymentsUKPinpad LoadGlobalPaymentsUKPinpad(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverGlobalPaymentsUKPinpad driver = new DriverGlobalPaymentsUKPinpad();

            if (deviceType != ConfigurationController.DEVICETYPE_GlobalPaymentsUK)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string sPort = node.SelectSingleNode(ConfigurationController.SETTING_IPPORT) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_IPPORT).InnerText;
            if (validate && sPort == string.Empty)
            {
                throw new Configuration.ConfigurationException("Global Payments UK - 'Port No is required'");
            }

            // int.TryParse also fails on empty text, but under validation the check above has
            // already caught that, so this reports only non-integer text such as "12a".
            int iPort;
            if (int.TryParse(sPort, out iPort) == false)
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Global Payments UK - 'Port No is not valid'");
                }
            }                

            string logFile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;
           
            driver.IpPort = iPort;
            driver.Logfile = logFile;

            return driver;
        }
        #endregion

        /// <summary>
        /// Turns a comma-separated list of decimal byte values into text through ASCII decoding:
        /// "72,105" gives "Hi", and empty input returns empty. Each item goes through
        /// Convert.ToByte, so values above 255, negatives or non-numbers throw. Bytes above 127
        /// decode as '?'.
        /// </summary>
        private static string StringFromAsciiList(string asciiList)
        {
            if (asciiList == "")
                return "";

            string[] numbers = asciiList.Split(Convert.ToChar(","));

            byte[] bytes = new byte[numbers.Length];

            for (int n = 0; n < numbers.Length; n++)
            {
                bytes[n] = Convert.ToByte(numbers[n]);
            }

            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Lookup used by LoadMonerisCloud: returns the text of the first direct child element with
        /// this name, or an empty string when there is none. A missing element and an empty one
        /// give the same result.
        /// </summary>
        private static string GetSetting(XmlNode node, string settingName)
        {
            if (node.SelectSingleNode(settingName) == null)
            {
                return string.Empty;
            }
            return node.SelectSingleNode(settingName).InnerText;
        }

        #region Load a Ievo FingerPrint reader from Xml

        /// <summary>
        /// Builds a DriverIevoFingerPrintReader from an IevoFingerPrintReader element. IpAddress
        /// and an integer IpPort are required under validation, with presence judged by
        /// Utility.ContainsData. ScannerNumber1, ScannerNumber2 and Logfile are optional text.
        /// </summary>
        private static IevoFingerPrintReader LoadIevoFingerPrintReader(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverIevoFingerPrintReader driver = new DriverIevoFingerPrintReader();

            if (deviceType != ConfigurationController.DEVICETYPE_IEVOFINGERPRINTREADER)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string ipAddress = string.Empty;
            if (node.SelectSingleNode(SETTING_IPADDRESS) == null)
            {
                ipAddress = string.Empty;
            }
            else
            {
                ipAddress = node.SelectSingleNode(ConfigurationController.SETTING_IPADDRESS).InnerText;
            }

            if (!Utility.ContainsData(ipAddress))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Ievo Fingerprint Reader - 'IpAddress' must be provided");
                }
            }

            string sPort = node.SelectSingleNode(ConfigurationController.SETTING_IPPORT) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_IPPORT).InnerText;
            if (validate && Utility.ContainsData(sPort) == false)
            {
                throw new Configuration.ConfigurationException("Ievo Fingerprint Reader - 'Port No is required'");
            }

            int iPort;
            // With validation off, an empty or non-integer port becomes 0.
            if (int.TryParse(sPort, out iPort) == false)
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("Ievo - 'Port No is not valid'");
                }
            }

            string scannerNumber1 = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_SCANNERNUMBER1) == null)
            {
                scannerNumber1 = string.Empty;
            }
            else
            {
                scannerNumber1 = node.SelectSingleNode(ConfigurationController.SETTING_SCANNERNUMBER1).InnerText;
            }

            string scannerNumber2 = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_SCANNERNUMBER2) == null)
            {
                scannerNumber2 = string.Empty;
            }
            else
            {
                scannerNumber2 = node.SelectSingleNode(ConfigurationController.SETTING_SCANNERNUMBER2).InnerText;
            }

            string logFile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;

            driver.IpPort = iPort;
            driver.Logfile = logFile;
            driver.IpAddress = ipAddress;
            driver.ScannerNumber1 = scannerNumber1;
            driver.ScannerNumber2 = scannerNumber2;


            return driver;
        }
        #endregion


        #region Load a OciusPayware from Xml

        /// <summary>
        /// Builds a DriverOciusPayware from a PaymentDevice element, the same element name the
        /// Ocius driver uses. IpAddress and separate integer TxnPort and StatusPort values are
        /// required under validation; Logfile is optional.
        /// </summary>
        private static OciusPayware LoadOciusPayware(XmlNode node, bool validate)
        {
            string deviceType = node.Name;
            string driverType = node.Attributes[ConfigurationController.ATTRIBUTE_DRIVER].InnerText;

            DriverOciusPayware ocius = new DriverOciusPayware();

            if (deviceType != ConfigurationController.DEVICETYPE_PAYMENTDEVICE)
            {
                throw new Configuration.ConfigurationException(Torrador.CustomClient.UI.Strings.EXCEPTION_CONFIGURATION_NOMATCH.Replace("%1", deviceType).Replace("%2", driverType));
            }

            string ipAddress = string.Empty;
            if (node.SelectSingleNode(ConfigurationController.SETTING_IPADDRESS) == null)
            {
                ipAddress = string.Empty;
            }
            else
            {
                ipAddress = node.SelectSingleNode(ConfigurationController.SETTING_IPADDRESS).InnerText;
            }

            if (!Utility.ContainsData(ipAddress))
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("OciusPayware - 'IpAddress' must be provided");
                }
            }

            string sTxnPort = node.SelectSingleNode(ConfigurationController.SETTING_TXN_IPPORT) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_TXN_IPPORT).InnerText;
            if (validate && Utility.ContainsData(sTxnPort) == false)
            {
                throw new Configuration.ConfigurationException("OciusPayware - 'Txn Port is required'");
            }

            // Each port is checked first for presence, then for being an integer; when
            // unvalidated, failures become 0. Example: TxnPort "4000" and StatusPort "4001" give
            // 4000 and 4001.
            int iTxnIpPort;
            if (int.TryParse(sTxnPort, out iTxnIpPort) == false)
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("OciusPayware - 'Txn Port is not valid'");
                }
            }

            string sStatusPort = node.SelectSingleNode(ConfigurationController.SETTING_STATUS_IPPORT) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_STATUS_IPPORT).InnerText;
            if (validate && Utility.ContainsData(sStatusPort) == false)
            {
                throw new Configuration.ConfigurationException("OciusPayware - 'Status Port is required'");
            }

            int iStatusIpPort;
            if (int.TryParse(sStatusPort, out iStatusIpPort) == false)
            {
                if (validate)
                {
                    throw new Configuration.ConfigurationException("OciusPayware - 'Status Port is not valid'");
                }
            }

            string logFile = node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE) == null ? string.Empty : node.SelectSingleNode(ConfigurationController.SETTING_LOGFILE).InnerText;

            // Properties are set only after every check, so a validation failure leaves no partly
            // filled driver behind.
            ocius.TxnPort = iTxnIpPort;
            ocius.StatusPort = iStatusIpPort;
            ocius.Logfile = logFile;
            ocius.IpAddress = ipAddress;

            return ocius;
        }
        #endregion
    }
}
