/*
 * Small enums naming the device kinds and the upgrade kinds the program chooses between.
 */
namespace WallDesigner
{
    public enum DeviceType
    {
        x4,
        dL8
    }

    public enum UpgradeType
    {
        Flash,
        Firmware
    }
}
