/*
 * Describes one editable configuration entry for a bindable settings list: a title, a text value,
 * an integer value and a ConfigType kind from the enum below. The constructor snapshots the
 * starting text and number so that Clear can later restore them.
 */
using Prism.Mvvm;
using System;

namespace PBV8015.Models
{
    public enum ConfigType
    {
        BOOLEAN,
        TIMEINTERVAL,
        MAXTIME,
        DATETIME,
        TEXT,
        VOID,
        VOLTAGE,
        CURRENT,
        FIRMWARE_VERSION,
        PROTOCOL,
        ADDRESS,
        DEVICE_INSTANCE,
        BAUDRATE,
        PARITY,
        SIZE,
        STOPBITE,
        SYSTEMINFO,
        SERIALCONFIG,
        RESISTANCE,
        CLOCK,
        IOCONFIG,
        AHU_START_DELAY,
        IOSTATUS
    }

    public class SettingsListItem : BindableBase
    {
        string defaultTextValue;
        int defaultValue;

        public SettingsListItem(string t, string tValue, ConfigType ty)
        {
            Title = t;
            TextValue = tValue;
            Type = ty;

            // The snapshot is taken after TextValue is set but before Value is ever assigned, so
            // defaultValue is always 0. For example, an item created with "9600" and then edited
            // to "19200" and 5 goes back to "9600" and 0 after Clear.
            defaultTextValue = textValue;
            defaultValue = Value;

        }
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        public int Value
        {
            get { return val; }
            set { SetProperty(ref val, value); }
        }

        public ConfigType Type
        {
            get => type;
            set { SetProperty(ref type, value); }
        }

        public string TextValue
        {
            get { return textValue; }
            set { SetProperty(ref textValue, value); }
        }

        private string title;
        private int val;
        private ConfigType type;
        private string textValue;

        public void Clear()
        {
            TextValue = defaultTextValue;
            Value = defaultValue;
        }
    }
}
