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
            // The extension key's default value is always written, even when progID is null or
            // empty, so an existing association can be overwritten with nothing.
            Registry.ClassesRoot.CreateSubKey(extension).SetValue("", progID);
            if (progID != null && progID.Length > 0)
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(progID))
                {
                    if (description != null)
                        key.SetValue("", description);
                    if (icon != null)
                        key.CreateSubKey("DefaultIcon").SetValue("", ToShortPathName(icon));
                    // Short paths contain no spaces, so the command needs no quotes around the
                    // program; "%1" is quoted because the opened file's path may have spaces.
                    if (application != null)
                        key.CreateSubKey(@"Shell\Open\Command")
                            .SetValue("", ToShortPathName(application) + " \"%1\"");
                }
        }

        public static bool IsAssociated(string extension)
        {
            bool assocFileFormat = false;
            // Counts the extension as associated whenever its key exists, whatever program it
            // points to.
            var extSub = Registry.ClassesRoot.OpenSubKey(extension);
            if (extSub != null)
            {
                assocFileFormat = true;
            }

            return assocFileFormat;
            
        }


        private static string ToShortPathName(string longName)
        {
            // Room for 1000 characters; the call's return value is not checked, so a failed or
            // too-long conversion yields whatever is in the buffer, possibly an empty string.
            StringBuilder s = new StringBuilder(1000);
            uint iSize = (uint) s.Capacity;
            GetShortPathName(longName, s, iSize);
            return s.ToString();
        }
    }
}
