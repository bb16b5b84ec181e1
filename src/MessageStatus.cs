/*
 * Defines the message languages, valued as Windows locale IDs such as 1033 for English, and the
 * four message severities.
 */
namespace CDInstallHelper
{
    internal enum LANGUAGE
    {
        GERMAN = 1031,
        ENGLISH = 1033,
        SPANISH = 1034,
        FRENCH = 1036,
        ITALIAN = 1040,
        RUSSIAN = 1049
    }

    internal enum MESSAGETYPE
    {
        INFO,
        WARNING,
        ERROR,
        SUCCESS
    }
}
