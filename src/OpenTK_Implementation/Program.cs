using IxnoNix.Framework;

namespace OpenTK_Implementation
{
    class Program
    {
        static void Main(string[] args)
        {
            AppDescriptor app_descriptor;

            app_descriptor = AppDescriptor.Default;

            OTKCore core = new OTKCore(null);
            core.Initialize(app_descriptor);
        }
    }
}
