// Maps URLReceiver's "__Internal" imports to the native stand-in (stubs/Native, built with cc) and
// hands it the links typed with the `url` command.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Player
{
    static class Native
    {
        [DllImport("__Internal")]
        static extern void nativeSetUrl(string url);

        public static void Map()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "libgaianative.so");
            DllImportResolver resolver = (name, assembly, searchPath) => name == "__Internal" ? NativeLibrary.Load(path) : IntPtr.Zero;
            NativeLibrary.SetDllImportResolver(typeof(URLReceiver).Assembly, resolver);
            NativeLibrary.SetDllImportResolver(Assembly.GetExecutingAssembly(), resolver);
        }

        public static void SetUrl(string url) => nativeSetUrl(url);
    }
}
