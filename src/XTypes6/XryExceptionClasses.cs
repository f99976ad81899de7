/*
 * Three ApplicationException subclasses that only pass their message to the base class, so that
 * callers can tell the cases apart by catching each type.
 */
using System;

namespace XTypes6
{
    // exception for 3,4,5 files
    public class Xry_3_To_5_FileVersionException : ApplicationException
    {
        /// <summary>
        /// Adds no state; the message is the only content.
        /// </summary>
        public Xry_3_To_5_FileVersionException(string message)
            : base(message)
        {

        }
    }

    // exception for 2 files
    public class Xry_2_FileVersionException : ApplicationException
    {
        public Xry_2_FileVersionException(string message)
            : base(message)
        {

        }
    }
    // exception when file already opened
    public class Xry_Failed_Already_Opened : ApplicationException
    {
        public Xry_Failed_Already_Opened(string message)
            : base(message)
        {

        }
    }
}
