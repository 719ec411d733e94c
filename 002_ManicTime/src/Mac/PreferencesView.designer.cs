using Foundation;
using System.CodeDom.Compiler;

namespace ManicTime.Mac
{
    [Register ("PreferencesView")]
    partial class PreferencesView
    {
    }
}
