/*
 * Base of every message. Each instance gets a fresh Guid Id when it is built. Serialize writes the
 * public properties and the Parameters field as indented JSON through Json.NET. Subclasses
 * override IsNotification and IsResponse to fix the message kind.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Torrador.Win.DeviceHandling.Gantner.Entities;

namespace Torrador.Win.DeviceHandling.Gantner.Commands
{
    public abstract class CommandBase
    {
        public string Caption { get; set; }

        #region JSON field names

        public Guid Id { get; set; }
        public virtual bool IsNotification { get; set; }
        public virtual bool IsResponse { get; set; }
        public bool? LoggedIn { get; set; }
        public Guid RequestId { get; set; }

        #endregion

        public Dictionary<string, object> Parameters = new Dictionary<string, object>();

        public CommandBase()
            : base()
        {
            Id = Guid.NewGuid();
        }

        public virtual string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

    }
}
