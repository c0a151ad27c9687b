/*
 * Declares the COM interfaces, class ids, constants and native calls that the dialog wrappers use
 * to drive the Windows common item dialog. Interface methods without PreserveSig turn a failing
 * HRESULT into a COMException. Methods marked PreserveSig return the HRESULT as an int for the
 * caller to compare with S_OK. Paths converts a shell item array into file-system paths, and both
 * the live selection and the final results are read through it.
 */
using System;
using System.Runtime.InteropServices;

namespace NORSANEX.ModernFileDialogs
{
    // The common item dialog of the Windows SDK (ShObjIdl_core.h), declared by hand. Each interface
    // lists every method in vtable order; the methods this library never calls keep IntPtr
    // parameters, since only their slot matters.

    /// <summary>
    /// One entry of the file type list: a label and its patterns, such as "*.a;*.b".
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct COMDLG_FILTERSPEC
    {
        /// <summary>
        /// Both fields marshal as pointers to UTF-16 strings, so an array of this struct can be
        /// passed directly to SetFileTypes.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)] public string pszName;
        [MarshalAs(UnmanagedType.LPWStr)] public string pszSpec;
    }

    /// <summary>
    /// These values are passed to the native dialog unchanged, so each one must match the SDK
    /// header it mirrors.
    /// </summary>
    static class ShellInterop
    {
        /// <summary>
        /// Option bits for SetOptions, which combine with bitwise OR. For example, FOS_NOCHANGEDIR
        /// | FOS_FORCEFILESYSTEM gives 0x48.
        /// </summary>
        public const uint FOS_OVERWRITEPROMPT = 0x2;
        public const uint FOS_NOCHANGEDIR = 0x8;
        public const uint FOS_PICKFOLDERS = 0x20;
        public const uint FOS_FORCEFILESYSTEM = 0x40;
        public const uint FOS_NOVALIDATE = 0x100;
        public const uint FOS_ALLOWMULTISELECT = 0x200;

        /// <summary>
        /// Paths passes this to GetDisplayName to request a file-system path for each item.
        /// </summary>
        public const uint SIGDN_FILESYSPATH = 0x80058000;

        /// <summary>
        /// State bits for SetControlState. A control that is both shown and usable needs both bits,
        /// which gives 0x3.
        /// </summary>
        public const uint CDCS_ENABLED = 0x1;
        public const uint CDCS_VISIBLE = 0x2;

        /// <summary>
        /// Values an OnOverwrite handler writes to its pResponse out parameter.
        /// </summary>
        public const int FDEOR_DEFAULT = 0;
        public const int FDEOR_ACCEPT = 1;
        public const int FDEOR_REFUSE = 2;

        /// <summary>
        /// The value compared with the int results of Show and of the PreserveSig methods.
        /// </summary>
        public const int S_OK = 0;
        /// <summary>
        /// Show returns this when the user cancels. unchecked lets the value, which has its high
        /// bit set, fit an int as a negative number.
        /// </summary>
        public const int ERROR_CANCELLED = unchecked((int)0x800704C7);

        /// <summary>
        /// MessageBoxW style bits and result. MB_YESNO | MB_ICONWARNING gives 0x34, and a click on
        /// Yes returns IDYES.
        /// </summary>
        public const uint MB_YESNO = 0x4;
        public const uint MB_ICONWARNING = 0x30;
        public const int IDYES = 6;

        /// <summary>
        /// This must equal the Guid on IShellItem, because SHCreateItemFromParsingName uses it to
        /// ask for that interface.
        /// </summary>
        public static readonly Guid IID_IShellItem = new Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe");

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception instead of a return value.
        /// pbc may be IntPtr.Zero.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        public static extern void SHCreateItemFromParsingName(string pszPath, IntPtr pbc, [In] ref Guid riid, out IShellItem ppv);

        /// <summary>
        /// Returns the calling thread's active window for use as an owner handle; it is IntPtr.Zero
        /// when there is none.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetActiveWindow();

        /// <summary>
        /// Returns the id of the button that was clicked, such as IDYES.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int MessageBoxW(IntPtr hWnd, string lpText, string lpCaption, uint uType);

        /// <summary>
        /// Every path of an item array, in order.
        /// </summary>
        public static string[] Paths(IShellItemArray items)
        {
            // Sizes the result from GetCount, then fills slot i from GetItemAt(i), so three items
            // give a three-element array in dialog order. A failing GetDisplayName throws, so one
            // bad item fails the whole call.
            items.GetCount(out uint count);
            var paths = new string[count];
            for (uint i = 0; i < count; i++)
            {
                items.GetItemAt(i, out IShellItem item);
                // out paths[i] writes the marshalled string straight into the array slot.
                item.GetDisplayName(SIGDN_FILESYSPATH, out paths[i]);
            }
            return paths;
        }
    }

    /// <summary>
    /// Creating this class with new makes the runtime call CoCreateInstance. The cast that follows
    /// performs QueryInterface for the interface the caller needs.
    /// </summary>
    [ComImport, Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7"), ClassInterface(ClassInterfaceType.None)]
    class FileOpenDialogCoClass
    {
    }

    [ComImport, Guid("C0B4E2F3-BA21-4773-8DBA-335EC946EB8B"), ClassInterface(ClassInterfaceType.None)]
    class FileSaveDialogCoClass
    {
    }

    /// <summary>
    /// Declared as IUnknown-based, so its slots start right after QueryInterface, AddRef and
    /// Release.
    /// </summary>
    [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellItem
    {
        void BindToHandler(IntPtr pbc, IntPtr bhid, IntPtr riid, IntPtr ppv);
        void GetParent(IntPtr ppsi);
        void GetDisplayName(uint sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
        void GetAttributes(uint sfgaoMask, IntPtr psfgaoAttribs);
        void Compare(IntPtr psi, uint hint, IntPtr piOrder);
    }

    /// <summary>
    /// Paths uses only GetCount and GetItemAt; valid indexes run from 0 to count-1.
    /// </summary>
    [ComImport, Guid("b63ea76d-1f85-456f-a19c-48159efa858b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellItemArray
    {
        void BindToHandler(IntPtr pbc, IntPtr bhid, IntPtr riid, IntPtr ppvOut);
        void GetPropertyStore(int flags, IntPtr riid, IntPtr ppv);
        void GetPropertyDescriptionList(IntPtr keyType, IntPtr riid, IntPtr ppv);
        void GetAttributes(int AttribFlags, uint sfgaoMask, IntPtr psfgaoAttribs);
        void GetCount(out uint pdwNumItems);
        void GetItemAt(uint dwIndex, out IShellItem ppsi);
        void EnumItems(IntPtr ppenumShellItems);
    }

    [ComImport, Guid("42f85136-db7e-439c-85f1-e4075d135fc8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IFileDialog
    {
        /// <summary>
        /// Show returns its HRESULT instead of throwing, so the caller can tell acceptance from
        /// cancellation by comparing with S_OK and ERROR_CANCELLED.
        /// </summary>
        [PreserveSig] int Show(IntPtr hwndOwner);
        /// <summary>
        /// cFileTypes must equal the array length, because the native side reads exactly that many
        /// entries.
        /// </summary>
        void SetFileTypes(uint cFileTypes, [In, MarshalAs(UnmanagedType.LPArray)] COMDLG_FILTERSPEC[] rgFilterSpec);
        void SetFileTypeIndex(uint iFileType);
        void GetFileTypeIndex(IntPtr piFileType);
        /// <summary>
        /// Advise hands back a cookie that Unadvise needs later to detach the event sink.
        /// </summary>
        void Advise(IFileDialogEvents pfde, out uint pdwCookie);
        void Unadvise(uint dwCookie);
        /// <summary>
        /// SetOptions replaces the whole option set rather than adding to it; GetOptions returns
        /// the bits currently set.
        /// </summary>
        void SetOptions(uint fos);
        void GetOptions(out uint pfos);
        /// <summary>
        /// SetDefaultFolder applies only when the dialog has no remembered folder, while SetFolder
        /// always chooses the starting folder.
        /// </summary>
        void SetDefaultFolder(IShellItem psi);
        void SetFolder(IShellItem psi);
        void GetFolder(IntPtr ppsi);
        void GetCurrentSelection(IntPtr ppsi);
        void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
        void GetFileName(IntPtr pszName);
        void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
        void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);
        void SetFileNameLabel(IntPtr pszLabel);
        void GetResult(out IShellItem ppsi);
        void AddPlace(IntPtr psi, int fdap);
        void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
        /// <summary>
        /// Close ends an open dialog, and hr becomes the value that Show returns.
        /// </summary>
        void Close(int hr);
        void SetClientGuid(IntPtr guid);
        void ClearClientData();
        void SetFilter(IntPtr pFilter);
    }

    /// <summary>
    /// Only GetResults and GetSelectedItems are called through this interface. Removing or
    /// reordering any earlier slot would shift them onto the wrong vtable entry.
    /// </summary>
    [ComImport, Guid("d57c7288-d4ad-4768-be02-9d969532d960"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IFileOpenDialog
    {
        // The IFileDialog slots again, since a C# interface cannot inherit a vtable.
        [PreserveSig] int Show(IntPtr hwndOwner);
        void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);
        void SetFileTypeIndex(uint iFileType);
        void GetFileTypeIndex(IntPtr piFileType);
        void Advise(IntPtr pfde, IntPtr pdwCookie);
        void Unadvise(uint dwCookie);
        void SetOptions(uint fos);
        void GetOptions(IntPtr pfos);
        void SetDefaultFolder(IntPtr psi);
        void SetFolder(IntPtr psi);
        void GetFolder(IntPtr ppsi);
        void GetCurrentSelection(IntPtr ppsi);
        void SetFileName(IntPtr pszName);
        void GetFileName(IntPtr pszName);
        void SetTitle(IntPtr pszTitle);
        void SetOkButtonLabel(IntPtr pszText);
        void SetFileNameLabel(IntPtr pszLabel);
        void GetResult(IntPtr ppsi);
        void AddPlace(IntPtr psi, int fdap);
        void SetDefaultExtension(IntPtr pszDefaultExtension);
        void Close(int hr);
        void SetClientGuid(IntPtr guid);
        void ClearClientData();
        void SetFilter(IntPtr pFilter);
        /// <summary>
        /// GetResults reads the accepted items, while GetSelectedItems works while the dialog is
        /// still open. Both throw on failure because neither is PreserveSig.
        /// </summary>
        void GetResults(out IShellItemArray ppenum);
        void GetSelectedItems(out IShellItemArray ppsai);
    }

    /// <summary>
    /// Every callback is PreserveSig, so a handler returns S_OK to continue, and a failure from
    /// OnFileOk keeps the dialog open.
    /// </summary>
    [ComImport, Guid("973510db-7d7f-452b-8975-74a85828d354"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IFileDialogEvents
    {
        [PreserveSig] int OnFileOk(IntPtr pfd);
        [PreserveSig] int OnFolderChanging(IntPtr pfd, IntPtr psiFolder);
        [PreserveSig] int OnFolderChange(IntPtr pfd);
        [PreserveSig] int OnSelectionChange(IntPtr pfd);
        [PreserveSig] int OnShareViolation(IntPtr pfd, IntPtr psi, out int pResponse);
        [PreserveSig] int OnTypeChange(IntPtr pfd);
        /// <summary>
        /// The handler fills pResponse, for example with FDEOR_ACCEPT to let the overwrite go
        /// ahead.
        /// </summary>
        [PreserveSig] int OnOverwrite(IntPtr pfd, IntPtr psi, out int pResponse);
    }

    /// <summary>
    /// Each control is addressed by the int id it was added with, and each list item by its own id
    /// within that control.
    /// </summary>
    [ComImport, Guid("e6fdd21a-163f-4975-9c8c-a69f1ba37034"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IFileDialogCustomize
    {
        void EnableOpenDropDown(int dwIDCtl);
        void AddMenu(int dwIDCtl, IntPtr pszLabel);
        void AddPushButton(int dwIDCtl, IntPtr pszLabel);
        void AddComboBox(int dwIDCtl);
        void AddRadioButtonList(int dwIDCtl);
        /// <summary>
        /// UnmanagedType.Bool marshals a 4-byte Win32 BOOL. Without it, COM interop would marshal a
        /// 2-byte VARIANT_BOOL and the native side would read the wrong value.
        /// </summary>
        void AddCheckButton(int dwIDCtl, [MarshalAs(UnmanagedType.LPWStr)] string pszLabel, [MarshalAs(UnmanagedType.Bool)] bool bChecked);
        void AddEditBox(int dwIDCtl, [MarshalAs(UnmanagedType.LPWStr)] string pszText);
        void AddSeparator(int dwIDCtl);
        void AddText(int dwIDCtl, [MarshalAs(UnmanagedType.LPWStr)] string pszText);
        void SetControlLabel(int dwIDCtl, IntPtr pszLabel);
        void GetControlState(int dwIDCtl, IntPtr pdwState);
        void SetControlState(int dwIDCtl, uint dwState);
        /// <summary>
        /// PreserveSig lets FileDialogEditBox treat a failure as an empty box without catching an
        /// exception. The text is meaningful only when the result is S_OK.
        /// </summary>
        [PreserveSig] int GetEditBoxText(int dwIDCtl, [MarshalAs(UnmanagedType.LPWStr)] out string ppszText);
        void SetEditBoxText(int dwIDCtl, IntPtr pszText);
        void GetCheckButtonState(int dwIDCtl, [MarshalAs(UnmanagedType.Bool)] out bool pbChecked);
        void SetCheckButtonState(int dwIDCtl, [MarshalAs(UnmanagedType.Bool)] bool bChecked);
        void AddControlItem(int dwIDCtl, int dwIDItem, [MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
        void RemoveControlItem(int dwIDCtl, int dwIDItem);
        void RemoveAllControlItems(int dwIDCtl);
        void GetControlItemState(int dwIDCtl, int dwIDItem, IntPtr pdwState);
        void SetControlItemState(int dwIDCtl, int dwIDItem, uint dwState);
        /// <summary>
        /// PreserveSig lets FileDialogItemList.ReadBack skip a failure code, such as when nothing
        /// is selected, without an exception.
        /// </summary>
        [PreserveSig] int GetSelectedControlItem(int dwIDCtl, out int pdwIDItem);
        void SetSelectedControlItem(int dwIDCtl, int dwIDItem);
        /// <summary>
        /// Controls added between this call and EndVisualGroup belong to the group.
        /// </summary>
        void StartVisualGroup(int dwIDCtl, [MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
        void EndVisualGroup();
        void MakeProminent(int dwIDCtl);
        void SetControlItemText(int dwIDCtl, int dwIDItem, IntPtr pszLabel);
    }

    /// <summary>
    /// Callbacks from the custom controls carry the control id, plus the item id for lists, and
    /// each one returns an HRESULT.
    /// </summary>
    [ComImport, Guid("36116642-D713-4b97-9B83-7484A9D00433"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IFileDialogControlEvents
    {
        [PreserveSig] int OnItemSelected(IntPtr pfdc, int dwIDCtl, int dwIDItem);
        [PreserveSig] int OnButtonClicked(IntPtr pfdc, int dwIDCtl);
        /// <summary>
        /// bChecked is the button's state after the toggle.
        /// </summary>
        [PreserveSig] int OnCheckButtonToggled(IntPtr pfdc, int dwIDCtl, [MarshalAs(UnmanagedType.Bool)] bool bChecked);
        [PreserveSig] int OnControlActivating(IntPtr pfdc, int dwIDCtl);
    }
}
