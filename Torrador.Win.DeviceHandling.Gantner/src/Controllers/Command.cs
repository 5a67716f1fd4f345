using System;
using Torrador.Win.DeviceHandling.Gantner.Enums;

namespace Torrador.Win.DeviceHandling.Gantner.Controllers
{
    /// <summary>
    /// One entry of the command table: the caption that identifies the command on the wire, the
    /// class it is read into, and the JSON template that new commands of this kind start from.
    /// </summary>
    public class Command
    {
        public string Id { get; set; }
        public GroupEnum Group { get; set; }
        public CommandType CommandType { get; set; }
        public Type CommandClass { get; set; }
        /// <summary>
        /// JSON text. May hold placeholders such as {RequestId} that the caller replaces before
        /// the text is parsed.
        /// </summary>
        public string Template { get; set; }

        public Command(string id, GroupEnum group, CommandType commandType, Type commandClass, string template)
        {
            Id = id;
            Group = group;
            CommandType = commandType;
            CommandClass = commandClass;
            Template = template;
        }
    }
}
