/*
 * Enables visual styles and GDI-based text rendering before Main creates the form.
 */
namespace SSL_Checker
{
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
