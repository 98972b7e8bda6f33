// Stand-in for the obfuscator's hidden string and number tables, which this source does not hold.
// Every member throws: nothing here decodes a value or holds plain text in its place.
using System;

internal static class StringTable
{
	internal static string xrp(int index) => throw NotHeld(index);

	internal static string GetString(int index) => xrp(index);

	internal static NotSupportedException NotHeld(int index)
		=> new NotSupportedException($"Hidden table entry {index} is not held by this source.");
}

internal static class IntConstants
{
	internal static int xrv(int index) => throw StringTable.NotHeld(index);

	internal static int GetValue(int index) => xrv(index);
}

internal static class ErrorMessages
{
	internal static string wae => throw StringTable.NotHeld(0);

	internal static string waf => throw StringTable.NotHeld(1);
}
