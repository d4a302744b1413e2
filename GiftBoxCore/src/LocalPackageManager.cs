/*
 * Reads an INI file that lists installable items and keeps the valid ones as LocalPackage objects.
 * The constructor reads the count from [Items] Item_Quantity, then visits sections Item_1 through
 * Item_N. An item needs a title and a silent-install command whose executable exists under the
 * repository folder; items that fail are recorded in bad_item_list. State records how parsing
 * ended, and the search methods look items up by name or by numeric app id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace GiftBox.Core
{
    class LocalPackageManager
    {
        static readonly string FileRepoPath = @"C:\eSupport\eDriver";  //external EXE path (not +"\\", the item path starts with "\\")
        static readonly string IniFilePath = @"C:\eSupport\eDriver\LIB\InstallAll.ini";  //ini file path

        /// <summary>
        /// BadIniFile if the file is missing, BadQuantity if the count is not an integer,
        /// ReadyStage once the loop finishes. If Item_Quantity is absent or empty, State is never
        /// assigned and keeps the enum's default value.
        /// </summary>
        LocalPackageManagerState State;

        /// <summary>
        /// Returns the number of characters copied. With a 255-character buffer, longer values are
        /// cut to 254 characters. A missing key copies the default, here "", into the buffer.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        List<LocalPackage> localpackage_list = new List<LocalPackage>();
        /// <summary>
        /// Holds the section names, such as "Item_3", of items skipped because of a missing title
        /// or command, or a missing executable.
        /// </summary>
        List<string> bad_item_list = new List<string>();

        public static string GetFileRepoPath()
        {
            return FileRepoPath;
        }

        public LocalPackageManager()
        {
            if (!File.Exists(IniFilePath))
            {
                State = LocalPackageManagerState.BadIniFile;
            }
            else
            {
                // One buffer is reused for every read; each call overwrites it, and a missing key
                // resets it to "", so earlier values do not carry over.
                StringBuilder SectionBuffer = new StringBuilder(255);
                int Item_Qty = new int();

                //reading item number
                if (GetPrivateProfileString("Items", "Item_Quantity", "", SectionBuffer, 255, IniFilePath) > 0)
                {
                    // A count of zero or less skips the loop and still ends in ReadyStage with an
                    // empty list.
                    if (!int.TryParse(SectionBuffer.ToString(), out Item_Qty))
                        State = LocalPackageManagerState.BadQuantity;  //not read correctly
                    else
                    {
                        //find all id
                        for (int i = 1; i <= Item_Qty; i++)
                        {
                            //Item_1, Item_2, ....
                            string section = "Item_" + i.ToString();
                            string title, cmd, path, arg, appid, executepath;
                            LocalPackage package;

                            GetPrivateProfileString(section, "Title_ENG", "", SectionBuffer, 255, IniFilePath);
                            if (!string.IsNullOrEmpty(SectionBuffer.ToString()))
                                title = SectionBuffer.ToString();
                            else
                            {
                                bad_item_list.Add(section);
                                continue;
                            }

                            // Trace: "\Setup\a.exe%%-s" splits into path "\Setup\a.exe" and
                            // argument "-s", and the file check uses FileRepoPath + path. Because
                            // empty entries are removed, "%%-s" makes "-s" the path. Pieces after
                            // the second are ignored, and cmd keeps the full unsplit string.
                            GetPrivateProfileString(section, "Slient_Install_Cmd", "", SectionBuffer, 255, IniFilePath);
                            if (!string.IsNullOrEmpty(SectionBuffer.ToString()))
                            {
                                string[] linesep = new string[] { "%%" };
                                cmd = SectionBuffer.ToString();
                                string[] cmd_arg = cmd.Split(linesep, StringSplitOptions.RemoveEmptyEntries);

                                if (cmd_arg.Length >= 1)
                                {
                                    path = cmd_arg[0];

                                    if (!File.Exists(FileRepoPath + path))
                                    {
                                        bad_item_list.Add(section);
                                        continue;
                                    }

                                    if (cmd_arg.Length >= 2)
                                        arg = cmd_arg[1];
                                    else
                                        arg = string.Empty;
                                }
                                else
                                {
                                    // This happens only when the command is made entirely of "%%"
                                    // separators; the item is then kept with an empty path and no
                                    // file check.
                                    path = string.Empty;
                                    arg = string.Empty;
                                }
                            }
                            else
                            {
                                bad_item_list.Add(section);
                                continue;
                            }

                            // APP_ID and Execute_Path are optional and default to empty strings.
                            GetPrivateProfileString(section, "APP_ID", "", SectionBuffer, 255, IniFilePath);
                            if (!string.IsNullOrEmpty(SectionBuffer.ToString()))
                                appid = SectionBuffer.ToString();
                            else
                                appid = string.Empty;

                            GetPrivateProfileString(section, "Execute_Path", "", SectionBuffer, 255, IniFilePath);
                            if (!string.IsNullOrEmpty(SectionBuffer.ToString()))
                                executepath = SectionBuffer.ToString();
                            else
                                executepath = string.Empty;

                            package = new LocalPackage(title, cmd, path, arg, appid, executepath);
                            localpackage_list.Add(package);
                        }

                        State = LocalPackageManagerState.ReadyStage;
                    }
                }
            }
        }

        //get data
        public ReadOnlyCollection<LocalPackage> GetList()
        {
            // A read-only view over the internal list, not a copy.
            return new ReadOnlyCollection<LocalPackage>(this.localpackage_list);
        }

        /// <summary>
        /// Returns the first item whose name matches exactly (case-sensitive), or null if none
        /// does.
        /// </summary>
        public LocalPackage SearchLocalPackage(string name)
        {
            foreach (LocalPackage item in localpackage_list)
            {
                if (item.name == name)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Items whose appid is empty or not an integer are skipped. An appid of "042" parses to 42
        /// and matches id 42, and the first match wins.
        /// </summary>
        public LocalPackage SearchLocalPackage(int id)
        {
            foreach (LocalPackage item in localpackage_list)
            {
                int result;
                if ((!string.IsNullOrEmpty(item.appid)) && int.TryParse(item.appid, out result))
                {
                    if (result == id)
                        return item;
                }
            }

            return null;
        }

        public LocalPackageManagerState GetState()
        {
            return State;
        }
    }
}
