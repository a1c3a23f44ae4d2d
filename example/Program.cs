// The start: does the host's part (engine loop, platform, scenes) and reads phone actions.
public static class Program
{
    public static void Main(string[] args) { }
}
