namespace Oblatix.ManicTime.Shared.ConsoleWriting
{
	public enum ConsoleWriterEntryType
	{
		Out,
		Info
	}
}
