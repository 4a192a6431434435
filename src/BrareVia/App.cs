/*
 * Application whose constructor creates its Login and calls SetLoginPage on it.
 */
using Xamarin.Forms;

namespace BrareVia
{
    public class App : Application
    {
        public Login login;

        public App()
        {
            login = new Login();
            login.SetLoginPage();
        }
    }
}
