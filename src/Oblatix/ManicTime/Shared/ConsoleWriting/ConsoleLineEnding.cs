namespace Oblatix.ManicTime.Shared.ConsoleWriting
{
	public enum ConsoleLineEnding
	{
		LineEnd,
		Continue
	}
}
