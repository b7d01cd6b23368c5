/*
 * Describes one setting change on a named block, optionally tied to a channel, as an application
 * event with status eSettingChanged. Both constructors fill the same fields, and the shorter one
 * uses ChannelID.Default. ToArgMap extends the base map with the setting name, the block name and
 * type, and the channel as an int. It then stores the new value under a type chosen by matching
 * the value's runtime type name, so numeric, boolean and string values keep their type and other
 * values become double or int.
 */
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;
using System;

namespace Keysight.BenchVue.InternalCommon.TypeSystem
{
    public class SettingChangeEvent : AppEventArg
    {
        private string _blockName;
        private string _blockType;
        private string _SettingName;
        private object _NewValue;
        private Common.TypeSystem.ChannelID _Channelid;
       


        public SettingChangeEvent(string blockType, string blockName, string settingName, object NewValue)
        {
            _enumAppStatus = enumAppStatus.eSettingChanged;
            _blockType = blockType;
            _SettingName = settingName;
            _NewValue = NewValue;
            _blockName = blockName;
            // Callers that name no channel get ChannelID.Default, which ToArgMap writes as its
            // integer value like any other channel.
            _Channelid = ChannelID.Default;
            
        }


        public SettingChangeEvent(Common.TypeSystem.ChannelID oChannel, string blockType, string blockName, string settingName, object NewValue)
        {
            _enumAppStatus = enumAppStatus.eSettingChanged;
            _blockType = blockType;
            _SettingName = settingName;
            _NewValue = NewValue;
            _blockName = blockName;
            _Channelid = oChannel;
        }

        public string BlockType
        {
            get { return _blockType; }
        }

        public string BlockName
        {
            get { return _blockName; }
        }
        public string SettingName
        {
            get { return _SettingName; }
        }
        public System.Object NewValue
        {
            get { return _NewValue; }
        }

        public Common.TypeSystem.ChannelID Channel
        {
            get { return _Channelid; }
        }


        /// <summary>
        /// NewValue must not be null, because every branch below calls GetType on it and a null
        /// value throws NullReferenceException before any NewValue entry is written.
        /// </summary>
        public override ArgMap ToArgMap()
        {
            Keysight.CommunicationsFabric.Protocol.ArgMap appSettingsmap = base.ToArgMap();
            appSettingsmap["SettingName"] = _SettingName;
            appSettingsmap["BlockName"] = _blockName;
            appSettingsmap["BlockType"] = _blockType;
            // The channel goes into the map as a plain int, not as a ChannelID, so readers of the
            // map must cast it back.
            appSettingsmap["ChannelID"] = (int)_Channelid;

            // Each branch compares the full name of the boxed value's type and then unboxes to
            // exactly that type. For example, a boxed 5 of type int matches the int test and is
            // stored as int 5, while a boxed byte matches none of the tests and reaches the final
            // conversion.
            if (NewValue.GetType().FullName == typeof(double).FullName || NewValue.GetType().FullName == typeof(System.Double).FullName)
            {
                appSettingsmap["NewValue"] = (double)NewValue;
            }
            else if (NewValue.GetType().FullName == typeof(int).FullName)
            {
                appSettingsmap["NewValue"] = (int)NewValue;
            }
            else if (NewValue.GetType().FullName == typeof(System.Int16).FullName)
            {
                appSettingsmap["NewValue"] = (System.Int16)NewValue;
            }
            else if (NewValue.GetType().FullName == typeof(short).FullName)
            {
                appSettingsmap["NewValue"] = (short)NewValue;
            }
            else if (NewValue.GetType().FullName == typeof(System.Int32).FullName)
            {
                appSettingsmap["NewValue"] = (System.Int32)NewValue;
            }
            else if (NewValue.GetType().FullName == typeof(long).FullName)
            {
                appSettingsmap["NewValue"] = (long)NewValue;
            }
            else if (NewValue.GetType().FullName == typeof(ushort).FullName)
            {
                appSettingsmap["NewValue"] = (ushort)NewValue;
            }
            else if (NewValue.GetType().FullName == typeof(uint).FullName)
            {
                appSettingsmap["NewValue"] = (uint)NewValue;
            }
            else if (NewValue.GetType().FullName == typeof(ulong).FullName)
            {
                appSettingsmap["NewValue"] = (ulong)NewValue;
            }
            else if (NewValue.GetType().FullName == typeof(bool).FullName || NewValue.GetType().FullName == typeof(System.Boolean).FullName)
            {
                // The bool passes through a ScalarParameter<bool> named after the setting, and the
                // map stores that parameter's Value rather than the parameter itself.
                ScalarParameter<bool> booleanvalue = new ScalarParameter<bool>(_SettingName);
                booleanvalue.Value = (bool)NewValue;
                appSettingsmap["NewValue"] = booleanvalue.Value;
            }
            else if (NewValue.GetType().FullName == typeof(string).FullName || NewValue.GetType().FullName == typeof(System.String).FullName)
            {
                appSettingsmap["NewValue"] = (string)NewValue;
            }
            else if (NewValue.GetType().FullName == typeof(float).FullName || NewValue.GetType().FullName == typeof(decimal).FullName)
            {
                // Float and decimal values are widened to double, so 2.5f is stored as 2.5 and
                // 0.1m becomes the nearest double to 0.1.
                appSettingsmap["NewValue"] = Convert.ToDouble(NewValue);
            }
            else
            {
                // Any other type, such as an enum or a byte, is converted to int; a type with no
                // such conversion throws InvalidCastException.
                appSettingsmap["NewValue"] = Convert.ToInt32(NewValue);
            }
            // The map holds the base entries plus SettingName, BlockName, BlockType, ChannelID and
            // NewValue.
            return appSettingsmap;
        }

       
    }
}
