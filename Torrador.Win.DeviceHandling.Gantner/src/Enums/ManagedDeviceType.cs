/*
 * Device kinds with explicit values 0 to 17, so each number stays fixed if members are reordered;
 * new kinds need an unused number.
 */
namespace Torrador.Win.DeviceHandling.Gantner.Enums
{
    public enum ManagedDeviceType
    {
        GATAccess = 0,
        GATCash = 1,
        GATCentral = 2,
        GATInfo = 3,
        GATReturn = 4,
        GATTime = 5,
        GATVendo = 6,
        GATecoTime = 7,
        GATWriter5200 = 8,
        GATWriter5250 = 9,
        GATWriter5300 = 10,
        GATWriter5310 = 11,
        GATWriter6000F = 12,
        GATWriter6000ISO = 13,
        GATWriter5350 = 14,
        GATNetWriter = 15,
        GATMobile = 16,
        GATVending6150 = 17
    }
}
