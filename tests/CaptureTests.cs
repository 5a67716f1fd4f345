/*
 * Drives each capture driver through CustomClientProgram: a test builds devices from XML, records
 * every reply that carries a device id, queues UI steps with Steps and then feeds a request
 * through Receive. The tests rely on Receive returning only after the driver's windows have been
 * worked and closed. So Steps must come first, because the request's modal window blocks the test
 * thread and only the timer ticking inside that modal loop can click through it. xUnit makes a new
 * instance for each test, so _sent, _timers and the temp folder start empty every time, and
 * Dispose stops all timers before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Torrador.CustomClient;
using Torrador.CustomClient.Configuration;
using Torrador.CustomClient.Drivers;
using Torrador.Win.DeviceHandling.Comms;
using Torrador.Win.DeviceHandling.Devices;
using Xunit;
using Message = Torrador.Win.DeviceHandling.Comms.Message;

namespace Tests
{
    /// <summary>
    /// Photos, document scanning and the smartcard reader through the program: devices come from a devices XML,
    /// requests go to CustomClientProgram, replies are collected from OnMessageSent. The capture windows, file
    /// dialogs and message boxes are worked from a timer that runs inside their modal loops. The DirectShow
    /// camera is the stubs/DirectShowLib stand-in; a document upload goes to a loopback HttpListener.
    /// </summary>
    public class CaptureTests : IDisposable
    {
        /// <summary>
        /// Replies in the order the program raised them; the assertions compare against this order.
        /// </summary>
        private readonly List<Message> _sent = new List<Message>();
        /// <summary>
        /// Scratch folder for the pictures and files the tests write; Dispose deletes it with its
        /// contents.
        /// </summary>
        private readonly string _dir = Pump.TempDir();
        /// <summary>
        /// Holds every timer Steps starts, so Dispose can stop those still watching; otherwise a
        /// timer is only disposed once its 20 s deadline passes.
        /// </summary>
        private readonly List<Timer> _timers = new List<Timer>();
        /// <summary>
        /// Set by Start and null until then, which Dispose allows for.
        /// </summary>
        private CustomClientProgram _program;
        private Control _invoker;

        [Fact]
        public void DirectShow_TakePictureSendsAnUprightJpegOfTheAskedSize()
        {
            // Four 32x24 quarters: red top-left, lime top-right, blue bottom-left and the white
            // background bottom-right, so any flip or mirror of the sent photo moves a colour into
            // the wrong corner.
            string image = Path.Combine(_dir, "quarters.png");
            using (Bitmap quarters = new Bitmap(64, 48))
            using (Graphics g = Graphics.FromImage(quarters))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Red, 0, 0, 32, 24);
                g.FillRectangle(Brushes.Lime, 32, 0, 32, 24);
                g.FillRectangle(Brushes.Blue, 0, 24, 32, 24);
                quarters.Save(image, ImageFormat.Png);
            }
            // The test expects the camera to deliver this picture; the finally clears the variable
            // so later tests in the process don't see it.
            Environment.SetEnvironmentVariable("DIRECTSHOW_STANDIN_IMAGE", image);
            try
            {
                // The camera runs at 322x240, yet the request asks for 200x150; the photo must
                // come out at the asked size.
                Start("<Camera Id='1' Driver='DirectShow'><ResolutionWidth>322</ResolutionWidth><ResolutionHeight>240</ResolutionHeight></Camera>");
                // Queued before the request, whose capture window would otherwise block with
                // nobody to press Take Picture.
                Steps(Step("frmDirectShowCapture", f => Click(f, "cmdTakePicture")));
                Receive(1, "REQUESTPHOTO", "WIDTH", "200", "HEIGHT", "150");
            }
            finally
            {
                Environment.SetEnvironmentVariable("DIRECTSHOW_STANDIN_IMAGE", null);
            }

            using (Bitmap photo = Photo(Assert.Single(_sent)))
            {
                Assert.Equal(new Size(200, 150), photo.Size);
                // Samples the middle of each quarter of the 200x150 photo: x 50 and 150, y 37 and
                // 112, about a quarter and three quarters across, expected to read R, G, B and RGB
                // for white.
                Assert.Equal(new[] { "R", "G", "B", "RGB" }, new[] { At(photo, 50, 37), At(photo, 150, 37), At(photo, 50, 112), At(photo, 150, 112) });
            }
        }

        [Fact]
        public void DirectShow_DeviceTestHasOnlyCancel_MissingCameraSendsPhotoError()
        {
            // Device 1 uses the default video device; device 2 asks for index 1, which the test
            // expects not to exist.
            DeviceCollection devices = Start("<Camera Id='1' Driver='DirectShow' /><Camera Id='2' Driver='DirectShow'><VideoDeviceNumber>1</VideoDeviceNumber></Camera>");
            bool takeShown = true;
            // Visibility is read before Cancel, since the click closes the form.
            Steps(Step("frmDirectShowCapture", f => { takeShown = Find(f, "cmdTakePicture").Visible; Click(f, "cmdCancel"); }));
            ((IDriverTestable)devices[0]).DeviceTest();
            // Dismisses the error box for the missing camera so the device 2 request can finish
            // with PHOTOERROR.
            Steps(Step("MessageBoxForm", f => f.Close()));
            Receive(2, "REQUESTPHOTO", "WIDTH", "10", "HEIGHT", "10");

            Assert.False(takeShown);
            // The device test's cancel is still reported as a reply from device 1; it has no
            // parameter, hence the trailing space Text leaves.
            Assert.Equal(new[] { "1 PHOTOCANCELLED ", "2 PHOTOERROR No video capture devices found at that index!" }, _sent.Select(Text));
        }

        [Fact]
        public void PhotoSelector_ChosenPictureIsSentScaled_CancelSendsPhotoCancelled()
        {
            Start("<Camera Id='2' Driver='PhotoSelector' />");
            // The 40x30 picture is expected back at 120x90, three times larger each way.
            Steps(Step("DialogForm", f => Choose(f, Picture())));
            Receive(2, "REQUESTPHOTO", "WIDTH", "120", "HEIGHT", "90");
            Steps(Step("DialogForm", f => Choose(f, null)));
            Receive(2, "REQUESTPHOTO", "WIDTH", "120", "HEIGHT", "90");

            Assert.Equal(new[] { "PHOTO", "PHOTOCANCELLED" }, _sent.Select(m => m.Subject));
            using (Bitmap photo = Photo(_sent[0]))
                Assert.Equal(new Size(120, 90), photo.Size);
        }

        [Fact]
        public void Wia_InitialisationRejectsMajorVersion6_AcquiredImageIsSentOrReported()
        {
            // Loaded without Start so DeviceInitialize can be called on its own.
            DeviceCollection devices = Load("<Camera Id='3' Driver='WIA' />");
            Exception init = Record.Exception(() => ((IDriver)devices[0]).DeviceInitialize());
            // Both sides are bools: on an OS major version of 6 initialisation must throw
            // DriverInitialisationFailure, on any other it must not throw that type.
            Assert.Equal(Environment.OSVersion.Version.Major == 6, init is DriverInitialisationFailure);

            Start(devices);
            string notAnImage = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(notAnImage, "not an image");
            // Three rounds in order: a text file that is no image, a real picture and a cancel,
            // giving PHOTOERROR, PHOTO and PHOTOCANCELLED; each lambda captures its own
            // iteration's value of chosen.
            foreach (string chosen in new[] { notAnImage, Picture(), null })
            {
                Steps(Step("DialogForm", f => Choose(f, chosen)));
                Receive(3, "REQUESTPHOTO", "WIDTH", "100", "HEIGHT", "80");
            }

            Assert.Equal(new[] { "PHOTOERROR", "PHOTO", "PHOTOCANCELLED" }, _sent.Select(m => m.Subject));
            // 40x30 becomes 100x80, which is not the same aspect ratio, so the photo is stretched
            // to exactly the asked size.
            using (Bitmap photo = Photo(_sent[1]))
                Assert.Equal(new Size(100, 80), photo.Size);
        }

        /// <summary>avicap32 does not exist under Mono: no capture driver is listed, so the start check fails and a
        /// request ends in PHOTOERROR when the capture window cannot be made.</summary>
        [Fact]
        public void Vfw_WithoutCaptureDriversInitialisationFailsAndRequestSendsPhotoError()
        {
            DeviceCollection devices = Load("<Camera Id='4' Driver='VFW'><ResolutionWidth>320</ResolutionWidth><ResolutionHeight>240</ResolutionHeight></Camera>");
            Assert.Empty(AVICapture.GetInstalledDrivers());
            Assert.Equal("Video device 0 was not found.", Assert.Throws<DriverInitialisationFailure>(() => ((IDriver)devices[0]).DeviceInitialize()).Message);

            // The request still goes ahead after the failed initialisation and must end in an
            // error reply.
            Start(devices);
            // Dismisses the error's message box so the request can return.
            Steps(Step("MessageBoxForm", f => f.Close()));
            Receive(4, "REQUESTPHOTO", "WIDTH", "100", "HEIGHT", "100");

            // Only the start of the error text is checked.
            Assert.StartsWith("4 PHOTOERROR avicap32", Text(Assert.Single(_sent)));
        }

        [Fact]
        public void DocumentScanner_PagesReviewedTurnedGreyAndPutToTheUrl()
        {
            using (Upload upload = new Upload())
            {
                Start(Scanner);
                // Two pages are taken, Upload opens the review window, and the review's Upload
                // sends them.
                Steps(Step("frmDocumentScanner", f => Click(f, "cmdTakePicture")), Step("frmDocumentScanner", f => Click(f, "cmdTakePicture")),
                    Step("frmDocumentScanner", f => Click(f, "btnUpload")), Step("frmDocumentScannerReviewUpload", f => Click(f, "btnUpload")));
                // Black-and-white on, sizes from 0 to 1000000 bytes; the query string must reach
                // the server untouched.
                Scan("DOC7", upload.Url + "docs/d7.jpg?sig=x", true, 0, 1000000);

                Assert.Equal("5 DOCUMENTSCANNED DOC7", Text(Assert.Single(_sent)));
                // The three headers are the ones Azure Blob Storage's Put Blob reads; FILENAME
                // becomes the content disposition.
                Assert.Equal("PUT /docs/d7.jpg?sig=x BlockBlob image/jpeg attachment; filename=\"scan.jpg\"", Assert.Single(upload.Requests));
                using (Bitmap page = new Bitmap(new MemoryStream(upload.Body)))
                {
                    Assert.Equal(new Size(640, 240), page.Size);       // two 320x240 pages side by side
                    // A point inside the first page (x 300 < 320); grey means R and G each lie
                    // within 8 of B.
                    Color c = page.GetPixel(300, 200);
                    Assert.True(Math.Abs(c.R - c.B) < 8 && Math.Abs(c.G - c.B) < 8, "not grey: " + c);
                }
            }
        }

        [Fact]
        public void DocumentScanner_SizeLimitsBlockUpload_CancelFailedUploadAndTestMode()
        {
            using (Upload upload = new Upload())
            {
                DeviceCollection devices = Start(Scanner);
                bool uploadEnabled = true;
                // One page, then the review's Upload state is recorded before Cancel, then the
                // scanner itself is cancelled.
                Steps(Step("frmDocumentScanner", f => Click(f, "cmdTakePicture")), Step("frmDocumentScanner", f => Click(f, "btnUpload")),
                    Step("frmDocumentScannerReviewUpload", f => { uploadEnabled = Find(f, "btnUpload").Enabled; Click(f, "cmdCancel"); }),
                    Step("frmDocumentScanner", f => Click(f, "cmdCancel")));
                // A minimum of 500000 bytes is expected to keep one small page from uploading,
                // leaving Upload disabled.
                Scan("DOC8", upload.Url + "docs/d8.jpg", false, 500000, 900000);
                Steps(TakeAndUpload());
                // The server answers 403 under /fail, so the reply carries the web request's error
                // text.
                Scan("DOC9", upload.Url + "fail/d9.jpg", false, 0, 1000000);
                // Queued before the device test, which runs the same take-and-upload path yet
                // reports DOCUMENTSCANNED with no id and sends nothing.
                Steps(TakeAndUpload());
                ((IDriverTestable)devices[0]).DeviceTest();

                Assert.False(uploadEnabled);
                Assert.Equal(new[] { "5 DOCUMENTSCANCANCELLED ", "5 DOCUMENTSCANERROR The remote server returned an error: (403) Forbidden.", "5 DOCUMENTSCANNED " },
                    _sent.Select(Text));
                // The one recorded request is DOC9's failed PUT; DOC8 was cancelled before any
                // upload.
                Assert.Single(upload.Requests);                         // the test mode uploads nothing
            }
        }

        /// <summary>The reader is a registered COM control, which Mono cannot create: requests end in errors. Its
        /// fields are read late-bound by name, which a managed object can answer, so the date rule runs here.</summary>
        [Fact]
        public void FujitsuSmartcard_RequestsReportErrors_FieldsAreReadByNameAndDatesAreDayMonthYear()
        {
            DeviceCollection devices = Load("<SmartcardReader Id='6' Driver='FujitsuSmartcard' />");
            Assert.Equal("Could not detect Fujitsu ActiveX DLL.", Assert.Throws<DriverInitialisationFailure>(() => ((IDriver)devices[0]).DeviceInitialize()).Message);
            Start(devices);
            // Both requests must fail with error replies, since the control cannot be created.
            Receive(6, "REQUESTSMARTCARD");
            Receive(6, "REQUESTBARCODE");
            Assert.Equal(new[] { "SMARTCARDERROR", "BARCODEERROR" }, _sent.Select(m => m.Subject));
            Assert.Empty(Application.OpenForms.OfType<Torrador.CustomClient.UI.frmProgress>());   // the progress window is closed again

            // Calls the driver's private readers directly: GetField for EMAIL, GetFieldDate for
            // the rest, passing the field name, the card's Type and a Card.
            Func<string, object> read = field => typeof(DriverFujitsuSmartcard).GetMethod(field == "EMAIL" ? "GetField" : "GetFieldDate", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(devices[0], new object[] { field, typeof(Card), new Card() });
            // "25/12/1970" must be read day/month/year, giving 25 December 1970.
            Assert.Equal(new DateTime(1970, 12, 25), read("DATE OF BIRTH"));
            // An empty answer must give the default DateTime.
            Assert.Equal(new DateTime(), read("EXPIRYDATE"));
            // A null answer must give an empty string.
            Assert.Equal("", read("EMAIL"));
        }

        /// <summary>What a card answers through GetDataItem.</summary>
        public class Card
        {
            public string GetDataItem(string name)
            {
                // Date of birth as day/month/year, an empty expiry date, and null for anything
                // else.
                return name == "DATE OF BIRTH" ? "25/12/1970" : name == "EXPIRYDATE" ? "" : null;
            }
        }

        /// <summary>
        /// Device 5 at 320x240 pages, used by both scanner tests.
        /// </summary>
        private const string Scanner = "<DocumentScanner Id='5' Driver='DocumentScanner'><ResolutionWidth>320</ResolutionWidth><ResolutionHeight>240</ResolutionHeight></DocumentScanner>";

        /// <summary>
        /// One page taken, then uploaded through the review window.
        /// </summary>
        private static Tuple<string, Action<Form>>[] TakeAndUpload()
        {
            return new[] { Step("frmDocumentScanner", f => Click(f, "cmdTakePicture")), Step("frmDocumentScanner", f => Click(f, "btnUpload")),
                Step("frmDocumentScannerReviewUpload", f => Click(f, "btnUpload")) };
        }

        /// <summary>
        /// Builds a full SCANDOCUMENT request; the bool goes out as "True" or "False" and the
        /// limits as plain digits.
        /// </summary>
        private void Scan(string id, string url, bool blackAndWhite, long min, long max)
        {
            Receive(5, "SCANDOCUMENT", "UNIQUEDOCSCANID", id, "UPLOADURL", url, "FILENAME", "scan.jpg", "MIMETYPE", "image/jpeg",
                "BLACKANDWHITE", blackAndWhite.ToString(), "OPTIONS", "", "MINSIZEBYTES", min.ToString(), "MAXSIZEBYTES", max.ToString());
        }

        private static DeviceCollection Load(string devicesXml)
        {
            // Wraps the device elements in the Devices root element.
            return ConfigurationController.GetConfiguredDevices("<Devices>" + devicesXml + "</Devices>", true);
        }

        private DeviceCollection Start(string devicesXml)
        {
            return Start(Load(devicesXml));
        }

        private DeviceCollection Start(DeviceCollection devices)
        {
            // CreateControl gives the invoker a window handle before the program gets it.
            _invoker = new Control();
            _invoker.CreateControl();
            _program = new CustomClientProgram(devices, _invoker);
            // Only replies with a device id above 0 are kept; any others are dropped.
            _program.OnMessageSent += m => { if (m.DeviceId > 0) _sent.Add(m); };
            return devices;
        }

        private void Receive(int deviceId, string subject, params string[] nameValues)
        {
            // nameValues holds name, value pairs; an odd count throws IndexOutOfRangeException on
            // the last name.
            Message message = new Message(deviceId, subject);
            for (int i = 0; i < nameValues.Length; i += 2)
                message.MessageParameters.Add(new MessageParameter(nameValues[i], nameValues[i + 1]));
            // Hands the request straight to the program's receive handler, with no link involved.
            _program.Communicator_MessageReceived(message);
        }

        private static string Text(Message m)
        {
            // Device, subject and first parameter value, e.g. "5 DOCUMENTSCANNED DOC7"; with no
            // parameter the line ends in a space.
            MessageParameter p = m.MessageParameters.Cast<MessageParameter>().FirstOrDefault();
            return m.DeviceId + " " + m.Subject + " " + (p == null ? "" : p.Value);
        }

        private static Bitmap Photo(Message m)
        {
            Assert.Equal("PHOTO", m.Subject);
            // The stream stays open because GDI+ reads from it for as long as the Bitmap lives.
            return new Bitmap(new MemoryStream(Convert.FromBase64String(m.MessageParameters["PHOTODATA"].Value)));
        }

        /// <summary>Which colour channels are strong at x, y.</summary>
        private static string At(Bitmap b, int x, int y)
        {
            Color c = b.GetPixel(x, y);
            // The 180 threshold leaves room for JPEG colour drift: pure red reads "R", white reads
            // "RGB", black reads "".
            return (c.R > 180 ? "R" : "") + (c.G > 180 ? "G" : "") + (c.B > 180 ? "B" : "");
        }

        private string Picture()
        {
            // The same path every call, so a later call overwrites the earlier blank 40x30 PNG.
            string file = Path.Combine(_dir, "picture.png");
            using (Bitmap b = new Bitmap(40, 30))
                b.Save(file, ImageFormat.Png);
            return file;
        }

        private static Tuple<string, Action<Form>> Step(string formType, Action<Form> act)
        {
            return Tuple.Create(formType, act);
        }

        /// <summary>
        /// Acts on each form (named by its type) in turn once it shows, from a timer that the modal loops run; the
        /// act is posted so the timer is free for the next step. The timer watches on till the test ends: after
        /// 20 s every form is closed, so no test hangs in a modal loop.
        /// </summary>
        private void Steps(params Tuple<string, Action<Form>>[] steps)
        {
            Queue<Tuple<string, Action<Form>>> queue = new Queue<Tuple<string, Action<Form>>>(steps);
            // Each call gets its own deadline, counted from when its steps are queued.
            DateTime deadline = DateTime.Now.AddSeconds(20);
            // A Windows Forms timer ticks on the UI thread's message loop, which ShowDialog keeps
            // running.
            Timer timer = new Timer { Interval = 100 };
            _timers.Add(timer);
            timer.Tick += (s, e) =>
            {
                if (DateTime.Now > deadline)
                {
                    timer.Dispose();
                    foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                        open.Close();
                    return;
                }
                // Nothing to do once the queue is empty; otherwise picks the newest visible open
                // form whose type name (no namespace) matches the next step.
                Form form = queue.Count == 0 ? null : Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType().Name == queue.Peek().Item1);
                if (form == null)
                    return;
                // Dequeued before the act is posted, so the next tick waits for the following step
                // rather than repeating this one.
                Action<Form> act = queue.Dequeue().Item2;
                form.BeginInvoke((MethodInvoker)(() => act(form)));
            };
            timer.Start();
        }

        private static Control Find(Form form, string name)
        {
            // Searches the whole control tree; Single throws unless exactly one control has that
            // name.
            return form.Controls.Find(name, true).Single();
        }

        private static void Click(Form form, string button)
        {
            ((Button)Find(form, button)).PerformClick();
        }

        /// <summary>Picks a file in Mono's file dialog (from any folder), or cancels it when file is null.</summary>
        private static void Choose(Form dialog, string file)
        {
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            // Mono's dialog form keeps its FileDialog in the private field owner.
            FileDialog owner = (FileDialog)dialog.GetType().GetField("owner", Private).GetValue(dialog);
            // Mono's file view makes image thumbnails on a thread that crashes the process once the dialog is gone
            object view = typeof(FileDialog).GetField("mwfFileView", Private).GetValue(owner);
            Action stopThumbnails = () => view.GetType().GetMethod("StopThumbnailCreation", Private).Invoke(view, null);
            // Stopped again after the file is set, since moving to the file's folder can start
            // thumbnails anew.
            stopThumbnails();
            if (file == null)
            {
                // Closing without a choice is a cancel; the tests expect PHOTOCANCELLED after it.
                dialog.Close();
                return;
            }
            // Sets both file and folder, so the file can sit in any folder.
            typeof(FileDialog).GetMethod("SetFileAndDirectory", Private).Invoke(owner, new object[] { file });
            stopThumbnails();
            ((Button)typeof(FileDialog).GetField("openSaveButton", Private).GetValue(owner)).PerformClick();
        }

        /// <summary>A loopback HTTP server that records each request and answers 403 under /fail, else 201.</summary>
        private class Upload : IDisposable
        {
            private readonly HttpListener _http = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public byte[] Body;
            public readonly string Url;

            public Upload()
            {
                // Binding port 0 lets the OS pick a free port, which is then released for
                // HttpListener to take.
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
                free.Stop();
                _http.Prefixes.Add(Url);
                _http.Start();
                // Waits for the first request; Answer keeps the chain going.
                _http.BeginGetContext(Answer, null);
            }

            private void Answer(IAsyncResult ar)
            {
                HttpListenerContext c;
                // After Close, EndGetContext throws and the chain ends here.
                try { c = _http.EndGetContext(ar); }
                catch (Exception) { return; }
                // Re-armed before this request is handled, so a following request can be accepted
                // meanwhile.
                _http.BeginGetContext(Answer, null);
                MemoryStream body = new MemoryStream();
                c.Request.InputStream.CopyTo(body);
                // Only the latest request's body is kept.
                Body = body.ToArray();
                lock (Requests)
                    Requests.Add(string.Join(" ", c.Request.HttpMethod, c.Request.Url.PathAndQuery, c.Request.Headers["x-ms-blob-type"],
                        c.Request.Headers["x-ms-blob-content-type"], c.Request.Headers["x-ms-blob-content-disposition"]));
                // 403 for any path under /fail, 201 Created otherwise.
                c.Response.StatusCode = c.Request.Url.AbsolutePath.StartsWith("/fail") ? 403 : 201;
                c.Response.Close();
            }

            public void Dispose()
            {
                _http.Close();
            }
        }

        public void Dispose()
        {
            // Timers go first so no tick closes forms while the rest is torn down.
            _timers.ForEach(t => t.Dispose());
            (_program?.Communicator as IDisposable)?.Dispose();
            _invoker?.Dispose();
            // Deletes the folder recursively, with every picture the test wrote.
            Directory.Delete(_dir, true);
        }
    }
}
