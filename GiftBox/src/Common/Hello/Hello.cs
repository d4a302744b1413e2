/*
 * Declares types for the Hello feature: an enum of three third-party apps, a record pairing one
 * app with a URL, first name, last name and email, and a registry value kind enum.
 */
using System;

namespace GiftBox.Common.Hello
{
    public enum HelloApp
    {
        Chrome,
        Dropbox,
        McAfee,
    }

    public class HelloAppInfo
    {
        public HelloApp Name { get; set; }

        public string Url { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }
    }

    /// <summary>
    /// Its numbers match Microsoft.Win32.RegistryValueKind, from None (-1) to QWord (11), so a
    /// value can be cast between the two enums.
    /// </summary>
    public enum RegistryValueKind
    {
        None = -1,

        Unknown = 0,

        String = 1,

        ExpandString = 2,

        Binary = 3,

        DWord = 4,

        MultiString = 7,

        QWord = 11,
    }
}
