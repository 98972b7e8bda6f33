internal enum EncodingFormat
{
	Base32,
	Hex
}
