/*
 * Plain data holders for a machine description: MachineInfo groups identity, network and memory
 * values with one operating-system, one motherboard and one processor record and a list of logical
 * disks. The classes have no behaviour; every member is a settable auto-property with no
 * validation, so any value can be left null or zero.
 */
using System.Collections.Generic;

namespace RENLEREN.Common
{
    /// <summary>
    /// Informações do computador (Ambiente.GetMachineInfo).
    /// </summary>
    public class MachineInfo
    {
        public string ComputerName { get; set; }
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public string Domain { get; set; }
        public ulong PhysicalMemory { get; set; }
        public OperatingSystemInfo OS { get; set; }
        public MotherboardInfo Motherboard { get; set; }
        public ProcessorInfo Processor { get; set; }
        /// <summary>
        /// One LogicalDiskInfo entry per disk; the list is not created here and stays null until
        /// assigned.
        /// </summary>
        public List<LogicalDiskInfo> LogicalDisks { get; set; }
    }

    public class OperatingSystemInfo
    {
        public string Family { get; set; }
        public string ServicePack { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Directory { get; set; }
        public string Architecture { get; set; }
    }

    public class MotherboardInfo
    {
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
    }

    public class ProcessorInfo
    {
        public string ID { get; set; }
        public ushort Type { get; set; }
        public string Socket { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public ushort AddressWidth { get; set; }
        public ushort DataWidth { get; set; }
        public ushort Architecture { get; set; }
        public uint SpeedMHz { get; set; }
        public uint BusSpeedMHz { get; set; }
        public ulong L2Cache { get; set; }
        public ulong L3Cache { get; set; }
        public uint Cores { get; set; }
        public uint Threads { get; set; }
    }

    /// <summary>
    /// Combines volume values (letter, sizes, serial) with the HD-prefixed values in one record, so
    /// one LogicalDiskInfo carries both sets.
    /// </summary>
    public class LogicalDiskInfo
    {
        public string Letter { get; set; }
        public ulong Size { get; set; }
        public ulong FreeSpace { get; set; }
        public string VolumeSerialNumber { get; set; }
        public string HDId { get; set; }
        public string HDCaption { get; set; }
        public string HDSerialnumber { get; set; }
        public ulong HDSize { get; set; }
        public uint HDSignature { get; set; }
        public string HDModel { get; set; }
        public string HDManufacturer { get; set; }
    }
}
