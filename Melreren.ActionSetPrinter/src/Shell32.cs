using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>
    /// The member of the Shell's automation object (Shell.Application in shell32.dll) that
    /// ActionSetPrinterViewModel calls, declared here in place of a COM reference to Shell32.
    /// Calls go through IDispatch by name.
    /// </summary>
    [ComImport, Guid("286E6F1B-7113-4355-9562-96B7E9D64C54"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IShellDispatch6
    {
        void FindPrinter(string name, string location, string model);
    }
}
