// The start: does the engine's part (Unity's) and sets the game going.
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}
