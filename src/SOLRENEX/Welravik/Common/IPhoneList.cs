using System;
using System.Linq;

namespace SOLRENEX.Welravik.Common
{
    /// <summary>
    /// Method names match GsmCommand codes AddPhone, RemovePhone and GetNumbers.
    /// </summary>
    public interface IPhoneList
    {
        void AddPhone(String phone, String description);
        /// <summary>
        /// Remove phone from mobile list.
        /// Phone number write without extra spaces.
        /// </summary>
        /// <param name="phone"></param>
        void RemovePhone(String phone);
        /// <summary>
        /// Returns list of numbers (global + local area) 
        /// </summary>
        String[] GetNumbers();
    }
}
