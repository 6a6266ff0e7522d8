using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Belverel.SQLTools.Explorer.TaskSchedulerInterop
{
    #region Task Scheduler
    /// <summary>
    /// The Guid and IUnknown base must match the COM interface, and methods bind in declaration
    /// order, so do not reorder them.
    /// </summary>
    [Guid("148BD528-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IEnumWorkItems
    {
        /// <summary>
        /// PreserveSig returns the HRESULT unchanged, so a fetch that ends early comes back as a
        /// status code instead of an exception.
        /// </summary>
        [PreserveSig()]
        int Next([In] uint RequestCount, out IntPtr Names, out uint Fetched); 
        void Skip([In] uint Count);
        void Reset();
        void Clone([Out, MarshalAs(UnmanagedType.Interface)] out IEnumWorkItems EnumWorkItems);
    };
    #endregion

    #region Task Editor
    [Guid("4086658a-cbbb-11cf-b604-00c04fd8d565"), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    interface IProvideTaskPage
    {
        /// <summary>
        /// phPage receives a property sheet page handle, which a PropSheetHeader can reference
        /// through phpage.
        /// </summary>
        void GetPage([In] int tpType, [In] bool fPersistChanges, out IntPtr phPage);
    };
       
    /// <summary>
    /// Values are Win32 PSH_ bits. They are combined with OR into PropSheetHeader.dwFlags, so each
    /// must stay a distinct bit.
    /// </summary>
    [Flags]
    enum PropSheetFlags : uint 
    {
        PSH_DEFAULT          = 0x00000000,
        PSH_PROPTITLE        = 0x00000001, /* PropertySheet(): Title is Property Sheet title */
        PSH_USEHICON         = 0x00000002, /* PropertySheet(): HICON is in union */
        PSH_USEICONID        = 0x00000004, /* PropertySheet(): pszIcon is in union */
        PSH_PROPSHEETPAGE    = 0x00000008, /* lParam is an array pointer */
        PSH_WIZARDHASFINISH  = 0x00000010,
        PSH_WIZARD           = 0x00000020,
        PSH_USEPSTARTPAGE    = 0x00000040,
        PSH_NOAPPLYNOW       = 0x00000080,
        PSH_USECALLBACK      = 0x00000100, /* PropertySheet(): pfnCallback is in union */
        PSH_HASHELP          = 0x00000200,
        PSH_MODELESS         = 0x00000400,
        PSH_RTLREADING       = 0x00000800,
        PSH_WIZARDCONTEXTHELP= 0x00001000,
        PSH_WIZARD97         = 0x01000000,
        PSH_WATERMARK        = 0x00008000, /* PropertySheet(): hbmWatermark is in union */
        PSH_USEHBMWATERMARK  = 0x00010000, /* PropertySheet(): hbmWatermark is in union */
        PSH_USEHPLWATERMARK  = 0x00020000, /* PropertySheet(): hbmWatermark is in union */
        PSH_STRETCHWATERMARK = 0x00040000, /* PropertySheet(): hbmWatermark is in union,
                                            *   add stretch capability to the header part,
                                            *   the blt of hbmWatermark is streteched */
        PSH_HEADER           = 0x00080000, /* PropertySheet(): hbmHead is in union */
        PSH_USEHBMHEADER     = 0x00100000,
        PSH_USEPAGELANG      = 0x00200000, /* PropertySheet(): use pszbmHeader to create a font */
    }

    /// <summary>
    /// Field order and types must match the native property sheet header. dwSize is expected to
    /// hold this struct's marshalled size.
    /// </summary>
    struct PropSheetHeader
    {
        public uint dwSize; 
        public uint dwFlags;
        public IntPtr hwndParent;
        /// <summary>
        /// Menu resource if PSH_USEHMODULE is set
        /// </summary>
        public IntPtr hInstance;
        /// <summary>
        /// Icon resource if PSH_USEHICON is set
        /// </summary>
        public IntPtr hIcon;
        public string pszCaption; 
        /// <summary>
        /// nPages is the number of page handles that phpage points to. nStartPage is the zero-based
        /// page shown first.
        /// </summary>
        public uint nPages; 
        private IntPtr startPageUnion;
        public uint nStartPage
        {
            get { return unchecked((uint)startPageUnion.ToInt64()); }
            set { startPageUnion = new IntPtr(unchecked((int)value)); }
        }
        public IntPtr phpage;
        public IntPtr pfnCallback; 
        public IntPtr hbmWatermark;
        public IntPtr hplWatermark;
        public IntPtr hbmHeader;
    }
    #endregion

}
