// The host's one tie to the app: it loads visMobile's App, as the platform project does.
using Xamarin.Forms;

namespace FormsHost
{
    public static partial class Program
    {
        static partial void LoadApplication(ref Application app)
        {
            app = new lanreTor.App();
        }
    }
}
