namespace SSL_Checker
{
    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            // STAThread is required for Windows Forms and the clipboard; Run blocks until the form
            // closes.
            Application.Run(new Code_check_SSL.Form1());
        }
    }
}
