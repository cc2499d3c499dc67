// WARNING
//
// This file has been generated automatically by Xamarin Studio to store outlets and
// actions made in the Xcode designer. If it is removed, Xamarin Studio will recreate
// it without Xcode designer references. Make changes in Xcode designer, not here.
//

using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	partial class virtualkeyboard
	{
	}
}
