using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
namespace Belverel.BDC.Studio
{
    /// <summary>
    /// SqlServerDiscovery Helper Class.
    /// </summary>
    public sealed class SqlServerDiscovery
    {
        #region constants
        //-----------------------------   GENERAL CLI CONSTANTS   ---------------
        const short SQL_HANDLE_ENV = 1;
        /// <summary>
        /// Handle type for a connection; it is allocated from an environment handle, so it must be
        /// freed before that environment.
        /// </summary>
        const short SQL_HANDLE_DBC = 2;
        const int SQL_MORE_INFO_YES = 1;
        /// <summary>
        /// Expected return of the browse call here: with only the driver given, the driver asks for
        /// more keywords and reports the server list as choices.
        /// </summary>
        const short SQL_NEED_DATA = 99;
        /// <summary>
        /// Starting size of the browse output buffer in characters; the call reports the length it
        /// needed when this is too small.
        /// </summary>
        const short DEFAULT_RESULT_SIZE = 1024;
        /// <summary>
        /// Only the driver keyword is sent, so the browse stops at the first step, where servers
        /// are listed.
        /// </summary>
        const string SQL_DRIVER_STR = "DRIVER={SQL Server}";

        //CLI constants
        const int SQL_ATTR_ODBC_VERSION = 200;
        /// <summary>
        /// Passed as the value itself, not a pointer, when setting the ODBC version attribute.
        /// </summary>
        const int SQL_OV_ODBC3 = 3;
        /// <summary>
        /// Declared but not set on the connection anywhere in this class.
        /// </summary>
        const int SQL_COPT_SS_BROWSE_CONNECT = 1241;
        const short SQL_SUCCESS = 0;

        #endregion

        #region DLL Imports


        /// <summary>
        /// Allocate a new Handle (Generic function)
        /// </summary>
        [DllImport("odbc32.dll")]
        static extern short SQLAllocHandle(short hType, IntPtr inputHandle, out IntPtr outputHandle);


        /// <summary>
        /// Set an ODBC Environment Attribute (SQL_ATTR_ODBC_VERSION == 200)
        /// </summary>
        [DllImport("odbc32.dll")]
        static extern short SQLSetEnvAttr(IntPtr henv, int attribute, IntPtr valuePtr, int strLength);


        /// <summary>
        /// Set an ODBC Connection Attribute (SQL_COPT_SS_BROWSE_CONNECT == 1241)
        /// </summary>
        [DllImport("odbc32.dll")]
        static extern short SQLSetConnectAttr(IntPtr henv, int attribute, IntPtr valuePtr, int strLength);
        
        /// <summary>
        /// Free an ODBC Handle (Free memory, connection)
        /// </summary>
        [DllImport("odbc32.dll")]
        static extern short SQLFreeHandle(short hType, IntPtr handle);


        /// <summary>
        /// Performs different depending upon the SQL_COPT_SS_BROWSE_CONNECT attr.
        /// First Call: Returns the Instructions for the Connection String
        /// when supplied with a SQL_DRIVER_STR
        /// Second Call: Return a list of potential Servers that can be connected to.
        /// </summary>
        [DllImport("odbc32.dll", CharSet = CharSet.Ansi)]
        static extern short SQLBrowseConnect(IntPtr hconn, StringBuilder inString, short inStringLength, StringBuilder outString, short outStringLength, out short outLengthNeeded);

        #endregion


        /// <summary>
        /// Returns a list of SQL Servers the ODBC driver can see
        /// over the network.
        /// </summary>
        public static string[] GetServers()
        {

            #region Setup
            // Stays null unless at least one server name is parsed, so callers must test for null
            // as well as an empty array.
            string[] reVal = null;
            string outStr = string.Empty;

            /*  Handle to the environment, then to the connection to SQL Server 
                Declared here so we can still get at it if something fails */
            System.IntPtr inPtr = System.IntPtr.Zero;
            // Both handles start at zero so the finally block can tell which ones were really
            // allocated.
            System.IntPtr conPtr = System.IntPtr.Zero;

            /*String for the ODBC driver - we want the Native MS SQL 
            driver on the machine. */
            StringBuilder inOutString = new StringBuilder(SQL_DRIVER_STR);
            StringBuilder outString = new StringBuilder(DEFAULT_RESULT_SIZE);

            /*	Length of inOutString, no of chars in outString, how many chars the 
                function wrote to outString. */
            short inLen = (short)inOutString.Length;
            // Written by the driver with the length of the full result, which may exceed the
            // buffer that was passed.
            short outLen = 0;
            #endregion

            try
            {
                /* Allocate an environment handle */
                if (SQLAllocHandle(SQL_HANDLE_ENV, inPtr, out inPtr) == SQL_SUCCESS)
                {
                    // The environment must declare the ODBC version before a connection handle can
                    // be allocated from it; any failure here skips straight to cleanup with an
                    // empty result.
                    if (SQLSetEnvAttr(inPtr, SQL_ATTR_ODBC_VERSION, (IntPtr)SQL_OV_ODBC3, 0) == SQL_SUCCESS)
                    {
                        /* Allocate a connection handle */
                        if (SQLAllocHandle(SQL_HANDLE_DBC, inPtr, out conPtr) == SQL_SUCCESS)
                        {
                            /* BrowseConnect to get the required connection string for the driver */
                            if (SQL_NEED_DATA == SQLBrowseConnect(conPtr, inOutString, inLen, outString, DEFAULT_RESULT_SIZE, out outLen))
                            {
                                //If the result is too big for our buffer, adjust our buffer size.
                                if (DEFAULT_RESULT_SIZE < outLen)
                                {
                                    // Grows the buffer to the length the driver reported so the
                                    // second call can return the whole list.
                                    outString.Capacity = outLen;

                                    //And do it all again with the adjusted buffer size.
                                    if (SQL_NEED_DATA != SQLBrowseConnect(conPtr, inOutString, inLen, outString, outLen, out outLen))
                                        throw new System.ApplicationException("Unabled to aquire SQL Servers from ODBC driver.");
                                }

                                //Grab the string out of the returned buffer.
                                outStr = outString.ToString();

                                /* 
                                 * Now pass the list returned from SQLBrowseConnect into our
                                 * 'To List of Servers' routine.
                                 * 
                                 * Response in this format
                                 * 'SERVER:Server Name (Long Form)=Server1,Server2,etc;WANT:the original BrowseConnect string i.e DSN=;DATABASE:empty else the inital database;NETWORK:depends upon driver;'
                                 * 
                                 */

                                //Get all the returned values
                                int i = outStr.IndexOf("{") + 1;
                                // Length of the text between the braces. If there is no "{", i is
                                // 0; if "}" is missing or comes first, l is not positive. Either
                                // way the list is treated as empty.
                                int l = outStr.IndexOf("}") - i;

                                if (i > 0 && l > 0)
                                {
                                    // For example "SERVER:Server={SRV1,SRV2};UID:Login ID=?" gives
                                    // "SRV1,SRV2".
                                    outStr = outStr.Substring(i, l);
                                }
                                else
                                {
                                    outStr = string.Empty;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure during discovery results in no servers rather than an exception to
                // the caller.
                outStr = string.Empty;
            }
            finally
            {
                // The connection handle is released first because it belongs to the environment
                // handle.
                if (conPtr != System.IntPtr.Zero)
                {
                    SQLFreeHandle(SQL_HANDLE_DBC, conPtr);
                }

                if (inPtr != System.IntPtr.Zero)
                {
                    SQLFreeHandle(SQL_HANDLE_ENV, inPtr);
                }
            }

            if (outStr.Length > 0)
            {
                // Splits on commas only, so "SRV1,SRV2" gives two entries; names are not trimmed.
                reVal = outStr.Split(",".ToCharArray());
            }

            return reVal;
        }


    }
}
