using Torrador.Win.DeviceHandling.Gantner.Entities;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torrador.Win.DeviceHandling.Gantner.Commands
{
    public class CommandResponse : CommandBase
    {
        public override bool IsNotification
        {
            get { return false; }
        }

        public override bool IsResponse
        {
            get { return true; }
        }

        /// <summary>
        /// Same dictionary as CommandBase.Parameters, so it is empty rather than null if the reply
        /// has no Parameters.
        /// </summary>
        public new Dictionary<string, object> Parameters { get { return base.Parameters; } set { base.Parameters = value; } }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ResultInformationEntity RequestStatus { get; set; }

        public CommandResponse()
            : base()
        { }

        /// <summary>
        /// The cast throws if the stored value is another type. Json.NET stores whole numbers as
        /// long, so asking for int fails.
        /// </summary>
        public T GetParameterValue<T>(string key, T defaultValue)
        {
            if (Parameters != null && Parameters.ContainsKey(key))
            {
                return (T)Parameters[key];
            }
            else
            {
                return defaultValue;
            }
        }

    }
}
