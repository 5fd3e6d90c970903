/*
 * Builds a Windows-only page that, as soon as it is constructed, writes a report of this machine's
 * details to the log. Each line comes from either a PerformanceCounterController query or a
 * DriveInfo property, and is passed to LogController.Show. The report is built in a fixed order:
 * names, displays, OS, CPU, video, drives, disks, BIOS, board, memory and network.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Versioning;

namespace RalleRa
{
    public partial class HardwarePage : Page
    {
        public HardwarePage()
        {
            InitializeComponent();

            // Runs synchronously inside the constructor, so the page is not returned until every
            // query and log call has finished, and an exception from any of them escapes the
            // constructor.
            GetHardwareInfo();
        }

        /// <summary>
        /// Marks the method as Windows-only for the platform compatibility analyzer, which warns on
        /// calls from code that may run on other platforms.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static void GetHardwareInfo()
        {
            {
                LogController.Show("Computer Name - " + PerformanceCounterController.GetComputerName());
                LogController.Show("Localhost Name - " + PerformanceCounterController.GetLocalhostName());
                LogController.Show($"Moniter Resolution - {PerformanceCounterController.GetMoniterResolution()}");
                LogController.Show($"Moniter Maximized Resolution - {PerformanceCounterController.GetMoniterMaximizedResolution()}");

                LogController.Show("System Path - " + PerformanceCounterController.GetSystemPath());
                LogController.Show("System Type - " + PerformanceCounterController.GetSystemType());
                LogController.Show("OS Bit - " + PerformanceCounterController.GetOSBit());

                LogController.Show("OS Version - " + PerformanceCounterController.GetOSVersion());

                LogController.Show($"Processor Count - {PerformanceCounterController.GetProcessorCount()}");

                LogController.Show("Cpu Name - " + PerformanceCounterController.GetCpuName());
                LogController.Show("Cpu SerialNumber - " + PerformanceCounterController.GetCpuSerialNumber());
                LogController.Show("Cpu Manufacturer - " + PerformanceCounterController.GetCPUManufacturer());

                // Writes one log line for each returned entry, so an empty array writes no CPU
                // speed lines.
                string[] Cpus = PerformanceCounterController.GetCpuMHZ();
                foreach (var Cpu in Cpus)
                {
                    LogController.Show("Cpu Mhz - " + Cpu);
                }

                // Only index 0 is requested, so at most one video device is reported.
                LogController.Show("Video PNPDeviceID - " + PerformanceCounterController.GetVideoPNPID(0));

                // A drive that is not ready, such as an empty card reader, throws when DriveFormat
                // or TotalSize is read, so it is skipped.
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady == false) continue;
                    // drive.Name is the root path, for example "C:\", and that string is what the
                    // volume serial lookup receives.
                    LogController.Show($"HDDDrive - {drive.Name} / {PerformanceCounterController.GetDiskVolumeSerialNumber(drive.Name)} / {drive.DriveFormat}");
                    // TotalSize is written as a raw byte count, while AvailableFreeSpace goes
                    // through FormatBytes, so the two figures on this line are in different forms.
                    LogController.Show($"HDDDrive - {drive.RootDirectory.Name} TotalSize : {drive.TotalSize} / AvailableFreeSpace : {StringExtension.FormatBytes(drive.AvailableFreeSpace)}");
                }

                string[] DiskSerials = PerformanceCounterController.GetDiskSerialNumber();
                foreach (var DiskSerial in DiskSerials)
                {
                    // Each serial is trimmed before logging, which removes any leading or trailing
                    // whitespace around the value.
                    LogController.Show("Disk SerialNumber - " + DiskSerial.Trim());
                }

                LogController.Show("BIOS SerialNumber - " + PerformanceCounterController.GetBIOSSerialNumber());

                LogController.Show("Board Manufacturer - " + PerformanceCounterController.GetBoardManufacturer());
                LogController.Show("Board ID - " + PerformanceCounterController.GetBoardID());
                LogController.Show("Board Type - " + PerformanceCounterController.GetBoardType());

                LogController.Show("Physical Memory Size - " + PerformanceCounterController.GetPhysicalMemory());

                LogController.Show($"Mac Address - {PerformanceCounterController.GetMacAddress()}");
                LogController.Show("Net Card MAC Address - " + PerformanceCounterController.GetNetCardMACAddress());

                var networkAdapters = PerformanceCounterController.GetNetworkAdapter();
                foreach (var networkAdapter in networkAdapters)
                {
                    // Each adapter writes one summary line, followed by one extra line for every
                    // address in its dnsIPs collection.
                    LogController.Show($"Net Card Address / - {networkAdapter.Name} / {networkAdapter.NetworkInterfaceType} / {networkAdapter.PhysicalAddress} / {networkAdapter.Speed} / {networkAdapter.GetSpeed()}");
                    foreach (var ip in networkAdapter.dnsIPs)
                    {
                        LogController.Show("Net Card Address / - " + ip);
                    }
                }

                var IpAddressset = PerformanceCounterController.GetIpAddress();
                foreach (var IpAddress in IpAddressset)
                {
                    LogController.Show("IP - " + IpAddress);
                }
            }
        }
    }
}
