/*
 * Enumerates four reason values; Default is zero, the enum's default value.
 */
using galveRa;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace lorriNo
{
	public enum CMwstReason
	{
		Default,
		GermanP13b,
		Free,
		Zero
	}
}
