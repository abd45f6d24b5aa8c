using System;

namespace QTSAKlient2.Models
{
    /// <summary>
    /// Available SHA algorithms
    /// </summary>
    public class ShaAlgorithmType
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="oid"></param>
        /// <param name="isChecked"></param>
        public ShaAlgorithmType(string name, string oid, bool isChecked = false)
        {
            // The oid is expected as a dotted OID string, as the BouncyCastle TspAlgorithms
            // constants supply.
            Name = name;
            Oid = oid;
            IsChecked = isChecked;
        }

        /// <summary>
        /// Selected algorithm
        /// </summary>
        public Boolean IsChecked { get; set; }
        /// <summary>
        /// Name of algorithm
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// Oid of algorithm
        /// </summary>
        public String Oid { get; set; }
    }
}
