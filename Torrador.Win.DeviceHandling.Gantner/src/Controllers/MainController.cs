namespace Torrador.Win.DeviceHandling.Gantner.Controllers
{
    public static class MainController
    {
        public static CommandController CommandController { get; private set; }
        public static CommunicationController CommunicationController { get; private set; }
        public static DeviceController DeviceController { get; private set; }
        public static JsonInterfaceController JsonInterfaceController { get; private set; }


        /// <summary>
        /// DeviceController and JsonInterfaceController must exist first because the later two
        /// constructors take them as arguments.
        /// </summary>
        static MainController()
        {
            //all the controllers are instantiated here, in this specific order
            //keep in mind to instantiate them in order, so you avoid null reference exceptions
            DeviceController = new Controllers.DeviceController();
            JsonInterfaceController = new Controllers.JsonInterfaceController();
            CommandController = new Controllers.CommandController(DeviceController);
            CommunicationController = new Controllers.CommunicationController(DeviceController, CommandController, JsonInterfaceController);
        }
    }
}
