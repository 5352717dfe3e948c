using SelraBex.Enums;

namespace SelraBex.Models
{
    /// <summary>
    /// Sealed class PingResult
    /// Contains a serialnunmber, product and comport property
    /// These properties are returned when a ping command was succesful
    /// </summary>
    public sealed class PingResult
    {
        /// <summary>
        /// Constructor, passes all the properties in to the object
        /// </summary>
        /// <param name="serialNumber">string</param>
        /// <param name="product">JalmebexProducts</param>
        /// <param name="comPort">string</param>
        public PingResult(string serialNumber, JalmebexProducts product, string comPort)
        {
            // Nothing is validated; values are stored as given.
            this.SerialNumber = serialNumber;
            this.Product = product;
            this.ComPort = comPort;
        }

        /// <summary>
        /// SerialNumber property
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Product property
        /// </summary>
        public JalmebexProducts Product { get; set; }

        /// <summary>
        /// ComPort property
        /// </summary>
        public string ComPort { get; set; }

        /// <summary>
        /// Overridden the ToString method
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Used for display and logs; Product prints as the enum member name, not its Display
            // name.
            return $"Serial Number: {this.SerialNumber}, Product: {this.Product}, ComPort: {this.ComPort}";
        }
    }
}
