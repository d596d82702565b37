// Stand-in for Microsoft Excel: the base of the stand-in's Excel objects. Mono has no COM; a class derived
// from a [ComImport] base (ComBase.il) whose static constructor registers an object-creation callback is a
// COM object to Mono, so Marshal.ReleaseComObject accepts it while its managed members keep working.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Each concrete subclass calls Register from its own static constructor. Such an object is reached
    /// through a proxy, so one object reads another's state only through properties and methods.
    /// </summary>
    public abstract class ComObject : ComBase
    {
        protected static void Register()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(outer => Marshal.GetIUnknownForObject(new object()));
        }
    }
}
