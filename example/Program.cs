// The start: does the engine's part and no more (filled in once the game compiles whole).
public static class Program
{
	public static void Main()
	{
	}
}
