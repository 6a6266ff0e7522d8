using System;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Security
{
    /// <summary>
    /// Implments a Security Service
    /// </summary>
    /// <remarks>
    /// <b>Overview</b><br/>
    /// The standard IDataSecurityService interface allows you to get different instances / implementations of 
    /// a Security Service based on your own custom environment.
    /// 
    /// Use this one if you want a shared security service key across all your customers.
    /// </remarks>
    public class SecurityKeyService : ISecurityKey
    {
        /// <summary>
        /// A single static 32-byte array is shared by every instance and returned directly, so a
        /// caller that changes the returned array changes the key for everyone.
        /// </summary>
        private static readonly byte[] key =
            new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public byte[] GetKey()
        {
            return key;
        }

    }

    /// <summary>
    /// Implments a Security Service
    /// </summary>
    /// <remarks>
    /// <b>Overview</b><br/>
    /// The standard IDataSecurityService interface allows you to get different instances / implementations of 
    /// a Security Service based on your own custom environment.
    /// 
    /// Use this one if you want a shared security service key across all your customers.
    /// </remarks>
    public class SecurityKeyServiceForDataSync : ISecurityKey
    {
        /// <summary>
        /// Kept separate from SecurityKeyService so the two can hold different keys; it is also
        /// returned by reference.
        /// </summary>
        private static readonly byte[] key =
            new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public byte[] GetKey()
        {
            return key;
        }

    }

}
