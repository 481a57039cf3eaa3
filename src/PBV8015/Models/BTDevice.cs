/*
 * Wraps a Plugin.BLE device in a Prism bindable model, holding the device handle alongside copies
 * of its name, id and signal reading. The constructor takes these values separately, while Update
 * re-reads all three from a fresh IDevice.
 */
using Plugin.BLE.Abstractions.Contracts;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;

namespace PBV8015.Models
{
    public class BTDevice : BindableBase
    {
        private IDevice device;
        private string name;
        private Guid id;
        private int rssi;
        /// <summary>
        /// Neither the constructor nor Update sets this, so it stays null until it is assigned from
        /// outside.
        /// </summary>
        private ObservableCollection<bool> signalStrength;

        public IDevice Device
        {
            get => device;
            set { SetProperty(ref device, value); }
        }

        public string Name
        {
            get => name;
            set { SetProperty(ref name, value); }
        }

        public Guid Id
        {
            get => id;
            set { SetProperty(ref id, value); }
        }

        public int Rssi
        {
            get => rssi;
            set { SetProperty(ref rssi, value); }
        }

        public ObservableCollection<bool> SignalStrength
        {
            get => signalStrength;
            set { SetProperty(ref signalStrength, value); }
        }

        public BTDevice(IDevice d, string n, Guid i, int r)
        {
            Device = d;
            Name = n;
            Id = i;
            Rssi = r;
        }

        /// <summary>
        /// The argument must not be null: Device is assigned first, so a null argument throws on
        /// reading Name after Device has already been cleared.
        /// </summary>
        internal void Update(IDevice device)
        {
            Device = device;
            Name = device.Name;
            Id = device.Id;
            Rssi = device.Rssi;
        }
    }
}
