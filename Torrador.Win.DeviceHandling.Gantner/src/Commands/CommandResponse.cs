using System;
using System.Globalization;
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
        /// A value of another type is converted, since Json.NET stores whole numbers as long.
        /// </summary>
        public T GetParameterValue<T>(string key, T defaultValue)
        {
            if (Parameters != null && Parameters.ContainsKey(key))
            {
                return Parameters[key] is T ? (T)Parameters[key] : (T)Convert.ChangeType(Parameters[key], typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                return defaultValue;
            }
        }

    }
}
