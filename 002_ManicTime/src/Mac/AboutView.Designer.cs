// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using System.CodeDom.Compiler;
using Foundation;

namespace ManicTime.Mac
{
	[Register ("AboutView")]
	partial class AboutView
	{
		
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
