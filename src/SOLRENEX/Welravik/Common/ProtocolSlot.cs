/*
 * Describes one ordered protocol slot with name, protocol text and description, serializable
 * through DataContract.
 */
using System;
using System.Runtime.Serialization;
namespace SOLRENEX.Welravik.Common
{
    [DataContract]
    public class ProtocolSlot
    {
        [DataMember]
        public int Order { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Protocol { get; set; }
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// A slot counts as empty when both Name and Protocol are null, empty or whitespace; Order
        /// and Description are ignored.
        /// </summary>
        public bool IsEmpty { 
            get {
                return String.IsNullOrWhiteSpace(Name) && String.IsNullOrWhiteSpace(Protocol);
            }
        }
    }
}
