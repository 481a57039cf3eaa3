// Stand-in for Plugin.BLE (not served here): CrossBluetoothLE.Current and its adapter. The units in range are
// simulated PBV8015 controllers (SimulatedController); a host or test may change the list or turn Bluetooth off.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static BluetoothLE Current { get; } = new BluetoothLE();
    }

    public class BluetoothLE : IBluetoothLE
    {
        public BluetoothState State { get; set; } = BluetoothState.On;
        public Adapter Adapter { get; } = new Adapter();
        IAdapter IBluetoothLE.Adapter => Adapter;
    }

    public class Adapter : IAdapter
    {
        // Plugin.BLE on Android makes a device's Id from its MAC address: the last 12 hex digits.
        public List<SimulatedController> DevicesInRange { get; set; } = new List<SimulatedController>
        {
            new SimulatedController("PBV8015 Kitchen", new Guid("00000000-0000-0000-0000-c8df84a1b2c3"), -58),
            new SimulatedController("PBV8015 Garage", new Guid("00000000-0000-0000-0000-c8df84a1e5f7"), -83)
        };

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        public Task StartScanningForDevicesAsync()
        {
            foreach (var unit in DevicesInRange.ToArray())
            {
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = unit });
            }
            return Task.CompletedTask;
        }

        public Task StopScanningForDevicesAsync()
        {
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device)
        {
            (device as SimulatedController)?.SetConnected(true);
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            (device as SimulatedController)?.SetConnected(false);
            return Task.CompletedTask;
        }

        public void DropConnection(IDevice device)
        {
            (device as SimulatedController)?.SetConnected(false);
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device });
        }
    }
}
