/*
 * Collects machine facts for reporting: operating system, screen size, system folder, processor,
 * video adapters, disks, board, memory, network and mouse. Most WMI values go through two helper
 * pairs. The searcher path runs "select * from" plus the class name, the ManagementClass path
 * enumerates instances, and both turn one property of each instance into a string array from which
 * a single-value helper picks one entry. Other methods read Environment, SystemInformation,
 * DriveInfo, NetworkInterface or the GetSystemDirectory API directly, and failures in the array
 * helpers go to the console while the helpers return whatever was collected.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;

namespace RalleRa;

internal class PerformanceCounterController
{
    /// <summary>
    /// Fills the caller's buffer with the system directory path; count is the buffer size in
    /// characters.
    /// </summary>
    [DllImport("kernel32", EntryPoint = "GetSystemDirectory")]
    private static extern void GetSystemDirectory(StringBuilder SysDir, int count);

    #region [ GetManagementClass ]

    [SupportedOSPlatform("windows")]
    private static ManagementObjectCollection GetManagementClass(String className)
    {
        // The ManagementClass is disposed on return while the collection it produced goes to the
        // caller, who disposes it with a using declaration.
        using (var mc = new ManagementClass(className))
        {
            return mc.GetInstances();
        }
    }

    [SupportedOSPlatform("windows")]
    public static int GetManagementClassCount(String className)
    {
        // Enumerates every instance of the class just to count them.
        using var instances = GetManagementClass(className);
        return instances.Count;
    }

    [SupportedOSPlatform("windows")]
    private static ManagementObjectCollection GetManagementObjectSearcher(String className)
    {
        // The class name is pasted after "select * from", so it may carry a WHERE clause, as
        // GetNetCardMACAddress does.
        using (var mc = new ManagementObjectSearcher("select * from " + className))
        {
            return mc.Get();
        }
    }

    [SupportedOSPlatform("windows")]
    public static int GetManagementObjectCount(String className)
    {
        using var results = GetManagementObjectSearcher(className);
        return results.Count;
    }

    [SupportedOSPlatform("windows")]
    private static String[] GetManagementObjectNames(String className, String key)
    {
        var NameList = new List<String>();
        try
        {
            using var results = GetManagementObjectSearcher(className);
            foreach (ManagementObject queryObj in results)
            {
                // Instances with no value for the key are skipped, so the array can be shorter
                // than the instance count and positions shift.
                if (queryObj[key] != null)
                {
                    NameList.Add(queryObj[key].ToString());
                }
            }
        }
        catch (Exception ex)
        {
            // After a failure mid-enumeration, the values collected so far are still returned.
            Console.WriteLine("[Exception] [GetManagementObjectNames] " + ex.Message);
        }
        return NameList.ToArray();
    }

    [SupportedOSPlatform("windows")]
    private static String GetManagementObjectName(String className, String key, int index = 0)
    {
        var names = GetManagementObjectNames(className, key);
        if (0 < names.Length)
        {
            // An index past the end yields an empty string instead of throwing; with two values,
            // index 1 returns the second and index 2 returns an empty string.
            if (index >= names.Length)
            {
                return string.Empty;
            }
            return names[index];
        }
        else
        {
            return String.Empty;
        }
    }

    #endregion

    #region [ GetManagementClasses ]

    [SupportedOSPlatform("windows")]
    private static String[] GetManagementClasses(String className, String key)
    {
        var NameList = new List<String>();
        try
        {
            using var instances = GetManagementClass(className);
            foreach (ManagementObject queryObj in instances)
            {
                // Instances whose property entry is null are skipped.
                var val = queryObj.Properties[key];
                if (val != null)
                {
                    NameList.Add(queryObj.Properties[key].Value.ToString());
                }
            }
        }
        catch (Exception ex)
        {
            // A failure, including a property whose Value is null, ends the loop; the values
            // gathered before it are returned.
            Console.WriteLine("[Exception] [GetManagementClasses] " + ex.Message);
        }
        return NameList.ToArray();
    }

    [SupportedOSPlatform("windows")]
    private static String GetManagementClass(String className, String key, int index = 0)
    {
        // Every caller in this class passes index 0, and the value at position 0 is returned
        // whenever any value exists.
        var names = GetManagementClasses(className, key);
        if (0 < names.Length)
        {
            if (index > names.Length)
            {
                return string.Empty;
            }
            return names[0];
        }
        else
        {
            return String.Empty;
        }
    }

    #endregion

    #region [ OS ]

    public static String GetOSBit()
    {
        return (Environment.Is64BitOperatingSystem) ? "64bit" : "32bit";
    }

    public static String GetOSVersion()
    {
        return Environment.OSVersion.VersionString;
    }

    public static String GetComputerName()
    {
        return Environment.MachineName;
    }

    /// <summary>локальный пк</summary>
    public static String GetLocalhostName()
    {
        // Reads the COMPUTERNAME environment variable, so the result is null when that variable is
        // unset, unlike GetComputerName.
        return Environment.GetEnvironmentVariable("COMPUTERNAME");
    }

    #endregion

    #region [ Resolution ]

    [SupportedOSPlatform("windows")]
    public static (int, int) GetMoniterMaximizedResolution()
    {
        // Width and height in pixels of a maximized window on the primary monitor.
        return (SystemInformation.PrimaryMonitorMaximizedWindowSize.Width, SystemInformation.PrimaryMonitorMaximizedWindowSize.Height);
    }

    [SupportedOSPlatform("windows")]
    public static (int, int) GetMoniterResolution()
    {
        return (SystemInformation.PrimaryMonitorSize.Width, SystemInformation.PrimaryMonitorSize.Height);
    }

    #endregion

    #region [ SystemPath ]

    public static String GetSystemPath()
    {
        // The buffer and its declared size are both 128 characters, and the text up to the first
        // null character is returned.
        var sysPath = new StringBuilder(128);

        GetSystemDirectory(sysPath, 128);

        return sysPath.ToString();
    }

    #endregion

    #region [ CPU ]

    [SupportedOSPlatform("windows")]
    public static String GetSystemType()
    {
        var systemType = String.Empty;

        using var instances = GetManagementClass("Win32_ComputerSystem");
        // The last instance wins; with no instances the result is an empty string.
        foreach (var obj in instances)
        {
            systemType = (obj as ManagementObject)["SystemType"].ToString();
        }

        return systemType;
    }

    [SupportedOSPlatform("windows")]
    public static string GetCpuName()
    {
        return GetManagementObjectName("Win32_Processor", "Name", 0);
    }

    [SupportedOSPlatform("windows")]
    public static string GetCpuSerialNumber()
    {
        // Goes through the ManagementClass path and reads ProcessorId of the first processor that
        // has one.
        return GetManagementClass("win32_Processor", "Processorid", 0);
    }

    [SupportedOSPlatform("windows")]
    public static string GetCPUManufacturer()
    {
        return GetManagementObjectName("Win32_Processor", "Manufacturer", 0);
    }

    public static int GetProcessorCount()
    {
        return Environment.ProcessorCount;
    }

    [SupportedOSPlatform("windows")]
    public static string[] GetCpuMHZ()
    {
        var NameList = new List<string>();

        using var instances = GetManagementClass("Win32_Processor");
        foreach (ManagementObject queryObj in instances)
        {
            // Adds one entry per processor instance, holding its current clock speed in megahertz
            // as text.
            NameList.Add(queryObj["CurrentClockSpeed"].ToString());
        }

        return NameList.ToArray();
    }

    [SupportedOSPlatform("windows")]
    public static uint GetCPUClockSpeed()
    {
        // Binds straight to the processor whose DeviceID is CPU0 and unboxes its CurrentClockSpeed
        // as uint, with no loop over other processors.
        using (var mo = new ManagementObject("Win32_Processor.DeviceID='CPU0'"))
        {
            return (uint)(mo["CurrentClockSpeed"]);
        }
    }

    #endregion

    #region [ Video ]

    [SupportedOSPlatform("windows")]
    /// <summary>비디오 보드명</summary>
    public static String GetVideoName(int index = 0)
    {
        // The index counts only controllers that have a Name value.
        return GetManagementObjectName("Win32_VideoController", "Name", index);
    }

    [SupportedOSPlatform("windows")]
    public static String GetVideoDeviceID(int index = 0)
    {
        return GetManagementObjectName("Win32_VideoController", "DeviceID", index);
    }

    [SupportedOSPlatform("windows")]
    public static String GetVideoPNPID(int index = 0)
    {
        return GetManagementObjectName("Win32_VideoController", "PNPDeviceID", index);
    }

    [SupportedOSPlatform("windows")]
    public static String GetVideoAdapterRAM(int index = 0)
    {
        // AdapterRAM is WMI's byte count turned into text.
        return GetManagementObjectName("Win32_VideoController", "AdapterRAM", index);
    }

    [SupportedOSPlatform("windows")]
    public static String GetVideoAdapterDACType(int index = 0)
    {
        return GetManagementObjectName("Win32_VideoController", "AdapterDACType", index);
    }

    [SupportedOSPlatform("windows")]
    public static String GetVideoMonochrome(int index = 0)
    {
        return GetManagementObjectName("Win32_VideoController", "Monochrome", index);
    }

    [SupportedOSPlatform("windows")]
    public static String GetVideoInstalledDisplayDrivers(int index = 0)
    {
        return GetManagementObjectName("Win32_VideoController", "InstalledDisplayDrivers", index);
    }

    [SupportedOSPlatform("windows")]
    public static String GetVideoDriverVersion(int index = 0)
    {
        return GetManagementObjectName("Win32_VideoController", "DriverVersion", index);
    }

    /// <summary>비디오 프로세서</summary>
    [SupportedOSPlatform("windows")]
    public static String GetVideoProcessor(int index = 0)
    {
        return GetManagementObjectName("Win32_VideoController", "VideoProcessor", index);
    }

    [SupportedOSPlatform("windows")]
    public static String GetVideoArchitecture(int index = 0)
    {
        return GetManagementObjectName("Win32_VideoController", "VideoArchitecture", index);
    }

    [SupportedOSPlatform("windows")]
    public static String GetVideoMemoryType(int index = 0)
    {
        return GetManagementObjectName("Win32_VideoController", "VideoMemoryType", index);
    }

    #endregion

    #region [ Disk ]

    [SupportedOSPlatform("windows")]
    public static string GetDiskVolumeSerialNumber(string drive)
    {
        // Regex.Unescape turns escape sequences such as a doubled backslash into single characters
        // before the value goes into the object path; "C:" passes through unchanged.
        drive = Regex.Unescape(drive);

        using (var disk = new ManagementObject("Win32_LogicalDisk.deviceid=\"" + drive + "\""))
        {
            // Get loads the instance's properties before the serial number is read; a missing
            // value gives an empty string.
            disk.Get();
            var obj = disk.GetPropertyValue("VolumeSerialNumber");
            return (obj == null) ? String.Empty : obj.ToString();
        }
    }

    [SupportedOSPlatform("windows")]
    public static string[] GetDiskVolumeSerialNumber()
    {
        List<string> deviceIds = new List<string>();

        using var instances = GetManagementClass("Win32_LogicalDisk");
        foreach (ManagementObject obj in instances)
        {
            // This overload returns device ids such as "C:", which can be passed to the string
            // overload to get each volume serial number.
            deviceIds.Add(obj["deviceid"].ToString());
        }

        return deviceIds.ToArray();
    }

    /// <summary>물리 하드디스크 사이즈</summary>
    [SupportedOSPlatform("windows")]
    public static string GetDisk()
    {
        // Size of the first physical drive that reports one, in bytes as text.
        return GetManagementClass("Win32_DiskDrive", "Size", 0);
    }

    /// <summary>각 디스크 볼륨 사이즈</summary>
    public static long[] GetDiskSize()
    {
        var driveInfo = DriveInfo.GetDrives();
        var diskSize = new List<long>();

        foreach (var drive in driveInfo)
        {
            // Drives that are not ready are skipped, so positions in this array need not match
            // DriveInfo.GetDrives.
            if (drive.IsReady)
                diskSize.Add(drive.TotalSize);
        }

        return diskSize.ToArray();
    }

    ///// <summary>디스크 정보 간단한 조회</summary>
    public static String[] GetDiskInfo()
    {
        List<String> infos = new List<String>();

        foreach (DriveInfo drive in System.IO.DriveInfo.GetDrives())
        {
            if (drive.IsReady)
            {
                // Byte counts are divided by 1024 three times and rounded to whole gigabytes;
                // 500,107,862,016 bytes is about 465.76 and shows as 466.
                var availableSize = Math.Round(Convert.ToDouble(drive.AvailableFreeSpace) / 1024 / 1024 / 1024);
                var FreeSpace = Math.Round(Convert.ToDouble(drive.TotalFreeSpace) / 1024 / 1024 / 1024);
                var TotalSize = Math.Round(Convert.ToDouble(drive.TotalSize) / 1024 / 1024 / 1024);
                // Available space takes the user's disk quota into account while free space is the
                // whole volume's, so a line reads like "C:\ Fixed Data NTFS 120 GB / 120 GB / 466
                // GB".
                infos.Add($"{drive.Name} {drive.DriveType} {drive.VolumeLabel} {drive.DriveFormat} {availableSize} GB / {FreeSpace} GB / {TotalSize} GB");
            }
        }

        return infos.ToArray();
    }

    [SupportedOSPlatform("windows")]
    public static String[] GetDiskSerialNumber()
    {
        return GetManagementObjectNames("Win32_PhysicalMedia", "SerialNumber");
    }

    [SupportedOSPlatform("windows")]
    public static string GetBIOSSerialNumber()
    {
        // The helper returns an empty string rather than null when nothing is found, so Trim
        // always has a string to work on.
        return GetManagementObjectName("Win32_BIOS", "SerialNumber", 0).Trim();
    }

    #endregion


    #region [ HardDrive 하드웨어 정보. 메인보드 ID, CPUID, BIOS ID, HDDID 조회 ]

    [SupportedOSPlatform("windows")]
    /// <summary>메인보드 누구껀지..</summary>
    public static String GetBoardManufacturer()
    {
        using (var searcher = new ManagementObjectSearcher(new SelectQuery("Select * from Win32_BaseBoard")))
        {
            using (var info = searcher.Get().GetEnumerator())
            {
                // Only the first baseboard returned by the query is read.
                info.MoveNext();
                using (var queryObj = info.Current as ManagementObject)
                {
                    return queryObj.GetPropertyValue("Manufacturer").ToString();
                }
            }
        }
    }

    [SupportedOSPlatform("windows")]
    public static String GetBoardID()
    {
        return GetManagementObjectName("Win32_BaseBoard", "SerialNumber", 0);
    }

    [SupportedOSPlatform("windows")]
    public static String GetBoardType()
    {
        return GetManagementObjectName("Win32_BaseBoard", "Product", 0);
    }

    [SupportedOSPlatform("windows")]
    public static String GetPhysicalMemory()
    {
        // Total physical memory in bytes as text, from the first computer-system instance.
        return GetManagementClass("Win32_ComputerSystem", "TotalPhysicalMemory", 0);
    }

    #endregion


    #region [ HardDrive 네트워크 정보 ]

    [SupportedOSPlatform("windows")]
    /// <summary>네트워크 연결 여부</summary>
    public static bool IsNetwork()
    {
        // True when SystemInformation reports a network connection present.
        return SystemInformation.Network;
    }

    /// <summary>IP 정보</summary>
    [SupportedOSPlatform("windows")]
    public static String[] GetIpAddress()
    {
        var ipList = new List<string>();

        try
        {
            using var instances = GetManagementClass("Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject queryObj in instances)
            {
                // The loop stops at the first IP-enabled adapter; all of that adapter's addresses
                // are returned and later adapters are ignored.
                if ((bool)queryObj["IPEnabled"])
                {
                    foreach (var ip in (Array)queryObj.Properties["IpAddress"].Value)
                    {
                        ipList.Add(ip.ToString());
                    }

                    break;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("[Exception] [GetIpAddress] " + ex.Message);
        }

        return ipList.ToArray();
    }

    [SupportedOSPlatform("windows")]
    /// <summary>맥 정보</summary>
    public static String[] GetMacAddress()
    {
        var macList = new List<string>();

        try
        {
            using var instances = GetManagementClass("Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject queryObj in instances)
            {
                // Unlike GetIpAddress, this keeps going and lists the MAC of every IP-enabled
                // adapter.
                if ((bool)queryObj["IPEnabled"])
                {
                    macList.Add(queryObj["MacAddress"].ToString());
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("[Exception] [GetMacAddress] " + ex.Message);
        }

        return macList.ToArray();
    }

    public static NetworkAdapter[] GetNetworkAdapter()
    {
        var networkList = NetworkInterface.GetAllNetworkInterfaces();
        var adpList = new List<NetworkAdapter>();

        foreach (var network in networkList)
        {
            // Every interface the system reports is wrapped, whatever its state.
            adpList.Add(new NetworkAdapter(network));
        }

        return adpList.ToArray();
    }

    [SupportedOSPlatform("windows")]
    public static string GetNetCardMACAddress()
    {
        // The WHERE clause rides in the class-name argument and excludes adapters without a MAC or
        // with Microsoft as manufacturer; the first remaining MAC is trimmed and returned, or an
        // empty string.
        return GetManagementObjectName("Win32_NetworkAdapter WHERE ((MACAddress Is Not NULL) AND (Manufacturer <> 'Microsoft'))", "MACAddress", 0).Trim();
    }

    #endregion


    #region [ HardDrive 입력 장치 정보 조회 ]

    [SupportedOSPlatform("windows")]
    public static string GetMouseButtons()
    {
        // The number of mouse buttons, as text.
        return SystemInformation.MouseButtons.ToString();
    }

    #endregion
}
