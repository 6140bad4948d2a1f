using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace MusicApp.Models.Activation
{
    /// <summary>
    /// This machine's fingerprint, sent as MachineId/deviceId: a SHA-256 hash of the processor, BIOS,
    /// board, product and first-disk identifiers read through WMI. Worked out once per process.
    /// </summary>
    public class SysFingerPrint
    {
        private static string _FingerPrint;

        private static readonly WMIQueryObj[] _Queries =
        {
            new WMIQueryObj { Class = "Win32_Processor", Property = "ProcessorId" },
            new WMIQueryObj { Class = "Win32_BIOS", Property = "SerialNumber" },
            new WMIQueryObj { Class = "Win32_BaseBoard", Property = "SerialNumber" },
            new WMIQueryObj { Class = "Win32_ComputerSystemProduct", Property = "UUID" },
            new WMIQueryObj { Class = "Win32_DiskDrive", Property = "SerialNumber", AppendCustomQuery = "WHERE Index = 0" },
        };

        public string Generate()
        {
            if (_FingerPrint == null)
            {
                string ids = null;
                try
                {
                    ids = ReadWmiIds();
                }
                catch (Exception)
                {
                    // No WMI here (System.Management is Windows-only): fall back to what the OS names.
                }
                if (string.IsNullOrEmpty(ids))
                {
                    ids = ReadOsIds();
                }
                using (SHA256 sha = SHA256.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(ids));
                    _FingerPrint = BitConverter.ToString(hash, 0, 16).Replace("-", "");
                }
            }
            return _FingerPrint;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadWmiIds()
        {
            List<string> values = new List<string>();
            foreach (WMIQueryObj query in _Queries)
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query.QueryString))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementBaseObject item in results)
                    {
                        values.Add(Convert.ToString(item[query.Property])?.Trim());
                        break;
                    }
                }
            }
            return string.Join("|", values);
        }

        private static string ReadOsIds()
        {
            string machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
            return string.Join("|", Environment.MachineName, Environment.ProcessorCount, Environment.OSVersion.VersionString, machineId);
        }
    }
}
