using System.CodeDom.Compiler;
using System.ComponentModel;

namespace XMLValue.My
{
    /// <summary>
    /// My application.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCode("MyTemplate", "8.0.0.0")]
    internal class MyApplication : Microsoft.VisualBasic.ApplicationServices.ConsoleApplicationBase
    {
        public MyApplication() : base()
        {
        }
    }
}
