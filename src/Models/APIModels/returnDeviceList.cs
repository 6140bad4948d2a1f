/*
 * Models device activation: DeviceList names the user, ResAPIDeviceList returns each device's
 * number, name, machine id, activation flag and optional activation time, and
 * Activatedeactivatedevice pairs a user email with one machine id.
 */
using System;
using System.Collections.Generic;

namespace MusicApp.Models.APIModels
{
    public class returnDeviceList : ResAPI
    {
        public int DeviceNumber { get; set; }
        public string DeviceName { get; set; }
        public string MachineId { get; set; }
        public DateTime? ActivatedOnDt { get; set; }
        public int Activated { get; set; }
    }

    public class Activatedeactivatedevice : ResAPI
    {
        public string UserEmail { get; set; }
        public string MachineId { get; set; }
    }

    public class DeviceList
    {
        public string UserEmail { get; set; }
    }

    public class ResAPIDeviceList
    {
        public int error { get; set; }
        public string msg { get; set; }
        public List<returnDeviceList> DeviceList { get; set; }
    }
}
