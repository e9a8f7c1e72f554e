using System;
using System.Runtime.InteropServices;

namespace TorviTro
{
    /// <summary>
    ///     COM interface for creating and extracting zip files.
    /// </summary>
    [Guid("8585AA91-0344-42AA-A33D-F0D11CC6692A")]
    [ComVisible(true)]
    public interface IZip
    {
        /// <summary>
        ///     Creates ZIP file with all subdirectories and their files.
        /// </summary>
        /// <param name="strSourceDir">The directory to archive.</param>
        /// <param name="strTargetPath">Target path of zip file.</param>
        [return: MarshalAs(UnmanagedType.I4)]
        int CreateZipFromDirectory(
            [MarshalAs(UnmanagedType.BStr)] string strSourceDir,
            [MarshalAs(UnmanagedType.BStr)] string strTargetPath);

        /// <summary>
        ///     Creates ZIP file with all subdirectories and their files.
        /// </summary>
        /// <param name="strSourceDir">The directory to archive.</param>
        /// <param name="strTargetPath">Target path of zip file.</param>
        /// <param name="bOverwrite">if true overwrite exisiting target path'</param>
        [return: MarshalAs(UnmanagedType.I4)]
        int CreateZipFromDirectory(
            [MarshalAs(UnmanagedType.BStr)] string strSourceDir,
            [MarshalAs(UnmanagedType.BStr)] string strTargetPath,
            [MarshalAs(UnmanagedType.Bool)] bool bOverwrite);


        /// <summary>
        ///     Extract zip file to directory.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        int ExtractToDirectory(
            [MarshalAs(UnmanagedType.BStr)] string strSourceFile,
            [MarshalAs(UnmanagedType.BStr)] string strTargetDir);

        /// <summary>
        ///     Extract zip file to directory.
        /// </summary>
        /// <param name="bOverwrite">
        ///     true: overwrite target directory, if exists
        /// </param>
        [return: MarshalAs(UnmanagedType.I4)]
        int ExtractToDirectory(
            [MarshalAs(UnmanagedType.BStr)] string strSourceFile,
            [MarshalAs(UnmanagedType.BStr)] string strTargetDir,
            [MarshalAs(UnmanagedType.Bool)] bool bOverwrite);

    }
}
