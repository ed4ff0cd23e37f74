namespace RENLEREN.Common.Enums
{
    /// <summary>
    /// Classes WMI consultadas por ManagementObjectHelper.
    /// </summary>
    public enum Win32Object
    {
        /// <summary>
        /// Each member name is spelled as the WMI class it refers to.
        /// </summary>
        Win32_OperatingSystem,
        Win32_ComputerSystem,
        Win32_Processor,
        Win32_PhysicalMemory,
        Win32_BaseBoard,
        Win32_LogicalDisk,
    }
}
