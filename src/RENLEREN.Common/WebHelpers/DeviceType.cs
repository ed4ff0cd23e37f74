namespace RENLEREN.Common.WebHelpers
{
    /// <summary>
    /// Tipo de dispositivo do cliente (Device.GetDeviceType).
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// First member and so the default (0) value; an unset DeviceType reads as PC.
        /// </summary>
        PC,
        Mobile,
        TabletPC,
        TV,
    }
}
