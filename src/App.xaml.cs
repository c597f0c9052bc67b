using System;
using System.Reflection;
using System.Security;
using System.Windows;

namespace VisualEditor
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The file passed on the command line (a .vme opened from Explorer or the jump list), or ""
        /// when there is none. MainWindow reads it once its content is rendered.
        /// </summary>
        public string commandline = "";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            if (e.Args.Length > 0)
                commandline = e.Args[0];

            // .vme files are opened through the shell, by Explorer and by the jump list's tasks
            // (their ApplicationPath is the file itself), so the type is registered to open with
            // this program. Writing the association needs rights the user may lack; the program
            // starts either way.
            if (!FileAssociation.IsAssociated(".vme"))
            {
                try
                {
                    FileAssociation.Associate(".vme", "VisualEditor.vme", "Файл VisualEditor",
                        AppDomain.CurrentDomain.BaseDirectory + "main.ico",
                        Assembly.GetExecutingAssembly().Location);
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (SecurityException)
                {
                }
            }
        }
    }
}
