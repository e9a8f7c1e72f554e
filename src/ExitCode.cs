/*
 * Integer results returned by the Zip methods: zero means success and each other member names one
 * failure kind, with names and values matching Win32 system error codes.
 */
namespace TorviTro
{
    /// <summary>
    /// Enumeration for all possible exitcodes.
    /// </summary>
    public enum ExitCode
    {
        ERROR_SUCCESS = 0,
        ERROR_INVALID_FUNCTION = 1,
        ERROR_FILE_NOT_FOUND = 2,
        ERROR_PATH_NOT_FOUND = 3,
        ERROR_ACCESS_DENIED = 5,
        ERROR_FILE_EXISTS = 80,
        ERROR_CANNOT_MAKE = 82,
        ERROR_CALL_NOT_IMPLEMENTED = 120,
        ERROR_BAD_ARGUMENTS = 160,
        ERROR_DIRECTORY = 267,
        ERROR_ERRORS_ENCOUNTERED = 774 
    }
}
