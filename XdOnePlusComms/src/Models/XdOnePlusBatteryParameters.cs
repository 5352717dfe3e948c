/*
 * Mutable battery and charger settings whose properties start from built-in defaults, so a fresh
 * instance is already fully populated.
 */
namespace XdOnePlusComms.Models
{
    public class XdOnePlusBatteryParameters
    {
        public ushort ChargeCurrent { get; set; } = 1100;
        public ushort ChargerCurrentLimit { get; set; } = 1500;
        public ushort TopOffCurrent { get; set; } = 44;
        public float ChargeVoltage { get; set; } = 4.2f;
        public float DesignCap { get; set; } = 2200;
        public float VEmpty { get; set; } = 3.0f;
        public float RecoveryVoltage { get; set; } = 3.4f;

        /// <summary>
        /// The text form joins every property as label:value pairs with spaces between them, for
        /// example "Charge Current:1100 …".
        /// </summary>
        public override string ToString()
        {
            return
                $"Charge Current:{ChargeCurrent} Charger Current Limit:{ChargerCurrentLimit} Top Off Current:{TopOffCurrent} ChargeVoltage:{ChargeVoltage} Design Cap:{DesignCap} V Empty:{VEmpty} Recovery Voltage:{RecoveryVoltage}";
        }
    }
}
