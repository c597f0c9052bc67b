using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace VisualEditor
{
    public class FileAssociation
    {
        [DllImport("Kernel32.dll")]
        private static extern uint GetShortPathName(string lpszLongPath,[Out] StringBuilder lpszShortPath, uint cchBuffer);

        // Associates a file with a program
        public static void Associate(string extension,
            string progID,
            string description,
            string icon,
            string application)
        {
            // Nothing is written without a progID, so an existing association is never
            // overwritten with nothing.
            if (progID != null && progID.Length > 0)
            {
                using (RegistryKey ext = Registry.ClassesRoot.CreateSubKey(extension))
                    ext.SetValue("", progID);
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(progID))
                {
                    if (description != null)
                        key.SetValue("", description);
                    if (icon != null)
                        using (RegistryKey iconKey = key.CreateSubKey("DefaultIcon"))
                            iconKey.SetValue("", ToShortPathName(icon));
                    // The program is quoted because a long name kept by a failed conversion may
                    // have spaces; "%1" is quoted because the opened file's path may have spaces.
                    if (application != null)
                        using (RegistryKey command = key.CreateSubKey(@"Shell\Open\Command"))
                            command.SetValue("", "\"" + ToShortPathName(application) + "\" \"%1\"");
                }
            }
        }

        public static bool IsAssociated(string extension)
        {
            bool assocFileFormat = false;
            // Counts the extension as associated whenever its key exists, whatever program it
            // points to.
            using (var extSub = Registry.ClassesRoot.OpenSubKey(extension))
                if (extSub != null)
                {
                    assocFileFormat = true;
                }

            return assocFileFormat;
            
        }


        private static string ToShortPathName(string longName)
        {
            // Room for 1000 characters; a failed or too-long conversion keeps the long name, so
            // an icon or command is never registered empty.
            StringBuilder s = new StringBuilder(1000);
            uint iSize = (uint) s.Capacity;
            uint length = GetShortPathName(longName, s, iSize);
            if (length == 0 || length >= iSize)
                return longName;
            return s.ToString();
        }
    }
}
