/*
 * Names of command and event sections; values are implicit and numbered from 0 in declaration
 * order, so inserting or reordering members changes them.
 */
namespace Torrador.Win.DeviceHandling.Gantner.Enums
{
    public enum GroupEnum
    {
        IFunlineCommandsSection,
        ICardReaderCommandsSection,
        INetWriterCommandsSection,
        IAccessCommandsSection,
        DirectConnectExtendedCommands,
        IAccessEngineAdapter,  //Group Name for Remote Commands
        IFunlineEventsSection,
        ICardReaderEventsSection,
        INetWriterEventsSection,
        IAccessEventsSection,
        IMobileEventsSection,
        IConfigurationEventsSection,
        Other
    }
}
