/*
 * Carries one battery's readings as a WCF data contract and derives display and charge figures
 * from them. TemperatureDisplay, ChargePercentage and the two usable-charge properties are
 * computed on each read rather than stored, so they follow any later change to the raw fields. The
 * BatteryState setter is the only member that triggers a hook, which subclasses can override.
 * Clone copies the stored properties into an instance of any subclass.
 */
using Common;
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Globalization;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfBattery : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public string SerialNumber { get; set; }

        [DataMember]
        public int Slot { get; set; }
        
        [DataMember]
        public bool UpsSlot { get; set; }
        
        [DataMember]
        public int LocationId { get; set; }
        
        [DataMember]
        public int ChargeLevel { get; set; }
        
        [DataMember]
        public int ChargeCapacity { get; set; }

        private BatteryState mBatteryState;

        [DataMember]
        public BatteryState BatteryState
        {
            get { return mBatteryState; }
            set
            {
                // The hook fires only on an actual change, so assigning the same state twice calls
                // it once. DataContractSerializer writes DataMember properties through their
                // setters. Deserializing a battery whose state differs from the field's default
                // value therefore also calls it.
                if (mBatteryState != value)
                {
                    mBatteryState = value;
                    OnBatteryStateChanged(mBatteryState);
                }
            }
        }

        protected virtual void OnBatteryStateChanged(BatteryState newState)
        {
        }

        [DataMember]
        public DateTime LastUpdatedTime { get; set; }
        
        [DataMember]
        public DateTime ManufacturingDate { get; set; }
        
        [DataMember]
        public double TemperatureDegF { get; set; }

        public string TemperatureDisplay
        {
            get
            {
                // The subtraction comes first and the arithmetic is in double. 212°F gives (212 -
                // 32) * 5 / 9 = 100, and the text reads 212.0°F (100.0°C), with the current
                // culture's decimal separator.
                double celcius = (TemperatureDegF - 32) * 5 / 9;
                return string.Format("{0:0.0}°F ({1:0.0}°C)", TemperatureDegF, celcius);
            }
        }

        public int ChargePercentage
        {
            get
            {
                // A zero capacity would divide by zero, and a disconnected battery reports 0
                // whatever its stored level.
                if (ChargeCapacity == 0
                    || BatteryState == BatteryState.Disconnected)
                    return 0;
                // Integer division truncates: level 1234 of capacity 5000 gives 123400 / 5000 =
                // 24, not 24.68.
                return ChargeLevel * 100 / ChargeCapacity;
            }
        }

        [ExcludeFromUpdateTest]
        public int UsableChargePercentage
        {
            get
            {
                // Both usable properties return 0 whenever CanDischarge() is false for the state.
                // Otherwise they pass the plain value through, so ChargePercentage's own zero
                // cases still apply.
                if (!BatteryState.CanDischarge())
                    return 0;
                return ChargePercentage;
            }
        }

        [ExcludeFromUpdateTest]
        public int UsableChargeLevel
        {
            get
            {
                if (!BatteryState.CanDischarge())
                    return 0;
                return ChargeLevel;
            }
        }

        public virtual string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SerialNumber = " + SerialNumber + "; ");
            sb.Append(string.Format("{0} = {1}; ", nameof(Slot), Slot));
            sb.Append(string.Format("{0} = {1}; ", nameof(UpsSlot), UpsSlot));
            sb.Append(string.Format("{0} = {1}; ", nameof(LocationId), LocationId));
            sb.Append(string.Format("{0} = {1}; ", nameof(ChargeLevel), ChargeLevel));
            sb.Append(string.Format("{0} = {1}; ", nameof(ChargeCapacity), ChargeCapacity));
            sb.Append(string.Format("{0} = {1}; ", nameof(BatteryState), BatteryState));
            sb.Append(string.Format("{0} = {1}; ", nameof(LastUpdatedTime), LastUpdatedTime));
            // ManufacturingDate is written as month/day/year with the invariant culture.
            // LastUpdatedTime above goes through string.Format and follows the current culture.
            sb.Append("ManufacturingDate = " + ManufacturingDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "; ");
            sb.Append(string.Format("{0} = {1:0.0}; ", nameof(TemperatureDegF), TemperatureDegF));
            return sb.ToString();
        }

        public T Clone<T>() where T : WcfBattery, new()
        {
            T clone = new T();
            // BatteryState is set through its setter, so the clone's OnBatteryStateChanged runs
            // when the copied state differs from the new instance's initial state. Derived values
            // need no copying because they are computed on read. Fields a subclass adds are not
            // copied.
            clone.BatteryState = BatteryState;
            clone.TemperatureDegF = TemperatureDegF;
            clone.ChargeLevel = ChargeLevel;
            clone.ChargeCapacity = ChargeCapacity;
            clone.ManufacturingDate = ManufacturingDate;
            clone.SerialNumber = SerialNumber;
            clone.LastUpdatedTime = LastUpdatedTime;
            clone.Slot = Slot;
            clone.UpsSlot = UpsSlot;
            clone.LocationId = LocationId;
            return clone;
        }
    }
}
