/*
 * Holds shared string constants: file-search patterns for workspace backup files, the database INI
 * file and all files, plus a single space, an empty string and two property names.
 */
namespace CDInstallHelper
{
    public static class Constants
    {
        public const string PatternWorkspaceBackup = "*.wsp6";
        public const string PatternDatabaseIni = "DB.INI";
        public const string PatternWildcard = "*.*";

        public const string PatternWhitespace = " ";
        public const string PatternEmpty = "";

        public const string MsiPropertyWorkspaceBackup = "CDPROP_DEF30";
        public const string MsiPropertyWorkspaceBackupFileName = "CDPROP_WSP6";
    }
}
