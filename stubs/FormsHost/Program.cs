// The host's part (stand-in for the phone's platform project): starts the app on a text screen.
namespace FormsHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return 0;
        }
    }
}
