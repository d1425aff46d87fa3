/*
 * Registers a file extension with Windows: the extension key's default value names a ProgID, and
 * the ProgID key gets a description, a default icon and an open command. The hive chooses whose
 * class registrations are written, and the shell is then told that associations changed.
 * SelfCreateAssociation fills in the ProgID, program path and icon from the executing assembly.
 */
using Microsoft.Win32;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CalroNia.Wpf.Tools {
    public static class FileAssociation {
        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        public static void CreateAssociation(string ProgID, string extension, string description, string application, string icon, KeyHive hive = KeyHive.CurrentUser) {
            RegistryKey Key = null, ProgID_key = null;
            // CurrentUser affects only the current user and needs no administrator rights.
            // LocalMachine applies to all users, and ClassesRoot writes through the merged classes
            // view.
            switch (hive) {
                case KeyHive.ClassesRoot:
                    Key = Registry.ClassesRoot.CreateSubKey(extension);
                    Key.SetValue("", ProgID);
                    ProgID_key = Registry.ClassesRoot.CreateSubKey(ProgID);
                    break;

                case KeyHive.CurrentUser:
                    Key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + extension);
                    Key.SetValue("", ProgID);
                    ProgID_key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + ProgID);
                    break;

                case KeyHive.LocalMachine:
                    Key = Registry.LocalMachine.CreateSubKey(@"Software\Classes\" + extension);
                    Key.SetValue("", ProgID);
                    ProgID_key = Registry.LocalMachine.CreateSubKey(@"Software\Classes\" + ProgID);
                    break;
            }
            if (ProgID_key != null) {
                if (description != null) {
                    ProgID_key.SetValue("", description);
                }
                if (icon != null) {
                    // ExpandString lets environment variables in the icon path be expanded when
                    // the value is read.
                    using (RegistryKey iconKey = ProgID_key.CreateSubKey("DefaultIcon")) iconKey.SetValue("", icon, RegistryValueKind.ExpandString);
                    using (RegistryKey openKey = ProgID_key.CreateSubKey(@"Shell\Open")) openKey.SetValue("icon", icon, RegistryValueKind.ExpandString);
                }
                if (application != null) {
                    // Quoting both the program path and %1 keeps paths with spaces intact; the
                    // shell puts the chosen file's path in place of %1.
                    using (RegistryKey commandKey = ProgID_key.CreateSubKey(@"Shell\Open\command")) commandKey.SetValue("", "\"" + application + "\" \"%1\"", RegistryValueKind.ExpandString);
                }
            }
            ProgID_key.Flush();
            ProgID_key.Close();
            Key.Close();

            const int SHCNE_ASSOCCHANGED = 0x08000000;

            // Without this notification, Explorer may keep showing old icons and handlers until it
            // reloads.
            SHChangeNotify(SHCNE_ASSOCCHANGED, 0x2000, IntPtr.Zero, IntPtr.Zero);
        }

        public static void SelfCreateAssociation(string extension, KeyHive hive = KeyHive.CurrentUser, string description = "") {
            string ProgID = Assembly.GetExecutingAssembly().EntryPoint.DeclaringType.FullName;//Example: MyAssemplyInformation1.Program
            string application = Assembly.GetExecutingAssembly().Location;//path to myApp.exe
            // An icon value made of a path followed by ,0 points at the first icon resource inside
            // that program file.
            CreateAssociation(ProgID, extension, description, application, application + ",0", hive);
        }
        public enum KeyHive {
            ClassesRoot = 0,
            CurrentUser = 1,
            LocalMachine = 2
        }
    }
}
