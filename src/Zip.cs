/*
 * Archives a directory into a zip file and extracts a zip file into a directory for COM clients,
 * reporting each outcome as an ExitCode integer. The two-argument methods forward to the overwrite
 * variants with overwrite false. Creation validates its arguments, clears or rejects an existing
 * target and makes the target's folder. CreateZip then compresses into a uniquely named temp file,
 * copies it to the target and deletes it, and a final check on the target decides the returned
 * code. Extraction validates, removes an existing target directory only when overwrite is true,
 * then extracts. Each method runs inside a trace scope on the shared static logger.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO.Compression;

namespace TorviTro
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM clients reach these
    /// methods only through IZip.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("EF45B2A4-887B-414D-93E4-CD1547B3CB59")]
    [ComVisible(true)]
    public class Zip : IZip
    {
        #region

        // creating a Logger istance
        private static readonly BaseLogger Logger = new BaseLogger("TorviTro", "Zip");

        #endregion

        #region

        /// <summary>
        /// Creates a new Zip object.
        /// </summary>
        public Zip()
        {
            using (Logger.TraceEx("Zip()"))
            {
                // Any exception while reading the assembly path or its file version is only
                // logged, so a COM client can still create the object.
                try
                {
                    var dllpath = Assembly.GetExecutingAssembly().Location;
                    if(dllpath != null)
                    {
                        Logger.Info("Loading assembly -> {0} {1}",
                        Path.GetFileName(dllpath),
                        FileVersionInfo.GetVersionInfo(dllpath).FileVersion );
                    }

                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
            }

        }

        #endregion

        #region IZip interface

        /// <summary>
        /// Creates ZIP file with all subdirectories and their files.
        /// </summary>
        /// <param name="strSourceDir">The directory to archive.</param>
        /// <param name="strTargetPath">Target path of zip file.</param>
        public int CreateZipFromDirectory(string strSourceDir, string strTargetPath)
        {

            using (Logger.TraceEx("(1) CreateZipFromDirectory"))
            {

                // Passing false means an existing target file makes the call return
                // ERROR_FILE_EXISTS instead of replacing it.
                return CreateZipFromDirectory(strSourceDir, strTargetPath, false);


            }

        }

        /// <summary>
        /// Creates ZIP file with all subdirectories and their files.
        /// </summary>
        /// <param name="strSourceDir">The directory to archive.</param>
        /// <param name="strTargetPath">Target path of zip file.</param>
        /// <param name="bOverwrite">if true overwrite exisiting target path'</param>
        public int CreateZipFromDirectory(string strSourceDir, string strTargetPath, bool bOverwrite)
        {

            using (Logger.TraceEx("(3) CreateZipFromDirectory"))
            {

                // Checks run in a fixed order and return before any file system change: source
                // null, source directory missing, target null. With a missing source and a null
                // target the result is therefore ERROR_DIRECTORY, not ERROR_BAD_ARGUMENTS.
                if (strSourceDir == null)
                {
                    Logger.Error("Argument strSourceDir is NULL.");
                    Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_BAD_ARGUMENTS);

                    return (int)ExitCode.ERROR_BAD_ARGUMENTS;
                }

                if (Directory.Exists(strSourceDir) == false)
                {
                    Logger.Error("Directory not found: '{0}'.", strSourceDir);
                    Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_DIRECTORY);

                    return (int)ExitCode.ERROR_DIRECTORY;
                }

                if (strTargetPath == null)
                {
                    Logger.Error("Argument strTargetPath is NULL.");
                    Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_BAD_ARGUMENTS);

                    return (int)ExitCode.ERROR_BAD_ARGUMENTS;
                }

                int n32ExitCode;

                Logger.Info("Source dir: {0}", strSourceDir);
                Logger.Info("Target path: {0}", strTargetPath);
                Logger.Info("Overwrite: {0}", bOverwrite);

                // An existing target is deleted up front only when overwrite is true; otherwise
                // the call stops with ERROR_FILE_EXISTS.
                if (File.Exists(strTargetPath))
                {
                    if (bOverwrite)
                    {
                        try
                        {
                            Logger.Info("Removing existing target zip file '{0}'.", strTargetPath);
                            File.Delete(strTargetPath);
                            // The re-check reports a file still present after Delete as
                            // ERROR_ACCESS_DENIED, so later steps never start with an old target
                            // in place.
                            if (File.Exists(strTargetPath))
                            {
                                Logger.Error("File not deleted: '{0}'", strTargetPath);
                                Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_ACCESS_DENIED);

                                return (int)ExitCode.ERROR_ACCESS_DENIED;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Removing file '{0}' faied.\n{1}", strTargetPath, ex);
                            Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_ACCESS_DENIED);

                            return (int)ExitCode.ERROR_ACCESS_DENIED;
                        }
                    }
                    else
                    {
                        Logger.Error("The file {0} exists.", strTargetPath);
                        Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_FILE_EXISTS);

                        return (int)ExitCode.ERROR_FILE_EXISTS;
                    }
                }

                var dirSource = new DirectoryInfo(strSourceDir);
                var fileTarget = new FileInfo(strTargetPath);


                try
                {
                    // The target's parent folder is created if needed so the final copy in
                    // CreateZip has a destination; any failure here maps to ERROR_CANNOT_MAKE.
                    Logger.Info("Check directory exists: {0}", fileTarget.DirectoryName);
                    if (Directory.Exists(fileTarget.DirectoryName) == false)
                    {
                        Logger.Info("Creating directory {0}", fileTarget.DirectoryName);
                        Directory.CreateDirectory(fileTarget.DirectoryName);
                    }
                    else
                    {
                        Logger.Info("Directory exits.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Creating directory {0} failed.\n{1}", fileTarget.DirectoryName, ex);
                    Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_CANNOT_MAKE);

                    return (int)ExitCode.ERROR_CANNOT_MAKE;
                }

                // An exception escaping CreateZip becomes ERROR_ERRORS_ENCOUNTERED, but execution
                // still continues to the existence check below.
                try
                {
                    n32ExitCode = CreateZip(dirSource, fileTarget);
                }
                catch (Exception ex)
                {
                    Logger.Error("Creating zip file failed.\n{0}", ex);
                    Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_ERRORS_ENCOUNTERED);
                    n32ExitCode = (int)ExitCode.ERROR_ERRORS_ENCOUNTERED;
                }

                // This check has the last word: with no file at the target the result is
                // ERROR_FILE_NOT_FOUND whatever CreateZip returned; with a file present,
                // CreateZip's code is returned as is. For example, a copy that succeeded followed
                // by a failed temp delete returns ERROR_ACCESS_DENIED (5) although the zip exists.
                Logger.Info("Check file exists: '{0}'", fileTarget.FullName);
                if (File.Exists(strTargetPath) == false)
                {
                    Logger.Error("File not found: '{0}'", fileTarget.FullName);
                    Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_FILE_NOT_FOUND);

                    return (int)ExitCode.ERROR_FILE_NOT_FOUND;
                }

                Logger.Info("File exits: '{0}'", fileTarget.FullName);
                Logger.Info("File size: {0}", fileTarget.Length);

                // Reached only when the target exists; the caller waits until a full collection
                // and all pending finalizers have run.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                Logger.Info("Return exitcode {0}", n32ExitCode);
                return n32ExitCode;

            }
        }

        /// <summary>
        /// Create zip from directory.
        /// </summary>
        private int CreateZip(DirectoryInfo dirSource, FileInfo outputFilePath)
        {
            using (Logger.TraceEx("CreateZip"))
            {
                // Starts as success and is replaced only by a failed compression or a failed temp
                // delete; other failures return directly.
                var n32ExitCode = (int)ExitCode.ERROR_SUCCESS;

                // zip to temp file. (Note: CreateFromDirectory throws an exception
                // if the output file already exists, so each call takes a temp name of its own.)
                var fileTemp = Path.GetTempPath() + outputFilePath.Name + "." + Guid.NewGuid().ToString("N") + ".tmp";

                // Path.GetTempPath ends with a directory separator, so for a target "a.zip" the
                // temp file is "a.zip.", then 32 hex digits from the GUID, then ".tmp", inside the
                // temp folder.
                Logger.Info("Creating temp zip file {0}", fileTemp);

                try
                {
                    // With includeBaseDirectory true the entries are stored under the source
                    // folder's own name, so a file x.txt in a source folder named data is archived
                    // beneath data rather than at the archive root.
                    ZipFile.CreateFromDirectory(dirSource.FullName, fileTemp, CompressionLevel.Optimal, true);
                }
                catch (Exception exc)
                {
                    Logger.Error(exc);
                    // A failed compression only sets the code; if a temp file still exists, the
                    // copy below still runs, and the call ends with ERROR_ERRORS_ENCOUNTERED
                    // unless a later step returns or sets another code.
                    n32ExitCode = (int)ExitCode.ERROR_ERRORS_ENCOUNTERED;
                }

                Logger.Info("Check file exists: '{0}'", fileTemp);
                // Without a temp file there is nothing to copy; the caller then finds no target
                // either and also returns ERROR_FILE_NOT_FOUND.
                if (File.Exists(fileTemp) == false)
                {
                    return (int)ExitCode.ERROR_FILE_NOT_FOUND;
                }


                Logger.Info("File exists: '{0}'", fileTemp);

                //
                // Move the temp. file to the target file.
                //
                try
                {
                    Logger.Info("Copying {0} to {1}", fileTemp, outputFilePath.FullName);
                    // File.Copy without overwrite fails if the target appeared after the earlier
                    // check; the temp file is then removed and the call returns
                    // ERROR_ERRORS_ENCOUNTERED.
                    File.Copy(fileTemp, outputFilePath.FullName);
                }
                catch (Exception ex)
                {
                    Logger.Error("Copying file '{0}' failed.\n{1}", fileTemp, ex);
                    File.Delete(fileTemp);
                    return (int)ExitCode.ERROR_ERRORS_ENCOUNTERED;
                }

                // The temp file is deleted only after a successful copy; if deletion fails the
                // target is kept and ERROR_ACCESS_DENIED is reported, which the caller returns
                // because the target exists.
                try
                {
                    Logger.Info("Removing temp zip file {0}", fileTemp);
                    File.Delete(fileTemp);
                }
                catch (Exception ex)
                {
                    Logger.Error("Removing file '{0}' failed.\n{1}", fileTemp, ex);
                    n32ExitCode = (int)ExitCode.ERROR_ACCESS_DENIED;
                }


                return n32ExitCode;
            }

        }

        /// <summary>
        /// Extract file to directory.
        /// </summary>
        public int ExtractToDirectory(string strSourceFile, string strTargetDir)
        {
            using (Logger.TraceEx("(1) ExtractToDirectory"))
            {
                // Passing false means an existing target directory makes the call return
                // ERROR_DIRECTORY instead of removing it.
                return ExtractToDirectory(strSourceFile, strTargetDir, false);
            }
        }


        /// <summary>
        /// Extract file to directory.
        /// </summary>
        /// <param name="bOverwrite">true: overwrite target directory, if exists</param>
        public int ExtractToDirectory(string strSourceFile, string strTargetDir, bool bOverwrite)
        {
            using (Logger.TraceEx("(2) ExtractToDirectory"))
            {
                // Checks run in a fixed order: source null, source file missing, target null, so a
                // missing source file with a null target yields ERROR_FILE_NOT_FOUND.
                if (strSourceFile == null)
                {
                    Logger.Error("Argument strSourceFile is NULL.");
                    Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_BAD_ARGUMENTS);

                    return (int)ExitCode.ERROR_BAD_ARGUMENTS;
                }

                if (File.Exists(strSourceFile) == false)
                {
                    Logger.Error("File not found: '{0}'.", strSourceFile);
                    Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_FILE_NOT_FOUND);

                    return (int)ExitCode.ERROR_FILE_NOT_FOUND;
                }

                if (strTargetDir == null)
                {
                    Logger.Error("Argument strTargetDir is NULL.");
                    Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_BAD_ARGUMENTS);

                    return (int)ExitCode.ERROR_BAD_ARGUMENTS;
                }


                Logger.Info("Source file: {0}", strSourceFile);
                Logger.Info("Target dir: {0}", strTargetDir);
                Logger.Info("Overwrite: {0}", bOverwrite);

                //
                // Check target directory
                //
                if (Directory.Exists(strTargetDir))
                {
                    // Without overwrite an existing directory is rejected with ERROR_DIRECTORY;
                    // with overwrite the whole directory tree is deleted, including files that did
                    // not come from the archive.
                    if (bOverwrite == false)
                    {
                        Logger.Error("The directory {0} exists.", strTargetDir);
                        Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_DIRECTORY);

                        return (int)ExitCode.ERROR_DIRECTORY;
                    }
                    else
                    {
                        try
                        {
                            Logger.Info("Removing directory {0}", strTargetDir);
                            // The recursive flag lets Delete remove a non-empty tree; without it a
                            // directory with contents would throw and the call would return
                            // ERROR_DIRECTORY.
                            Directory.Delete(strTargetDir, true);
                            // The re-check turns a directory still present after Delete into
                            // ERROR_DIRECTORY, so extraction never starts into an old tree.
                            if (Directory.Exists(strTargetDir))
                            {
                                Logger.Error("Removing directory {0} failed.", strTargetDir);
                                Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_DIRECTORY);

                                return (int)ExitCode.ERROR_DIRECTORY;
                            }

                            Logger.Info("Removed directory {0}", strTargetDir);

                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Removing directory {0} failed:\n{1}", strTargetDir, ex);
                            Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_DIRECTORY);

                            return (int)ExitCode.ERROR_DIRECTORY;
                        }

                    }
                }


                //
                // Extract
                //
                try
                {
                    Logger.Info("Extracting file '{0}' to target directory '{1}'.", strSourceFile, strTargetDir);
                    // ZipFile.ExtractToDirectory creates the target directory itself and does not
                    // overwrite files; any exception it throws, such as for a corrupt archive,
                    // maps to ERROR_ERRORS_ENCOUNTERED.
                    ZipFile.ExtractToDirectory(strSourceFile, strTargetDir);
                }
                catch (Exception ex)
                {
                    Logger.Error("Extracting file {0} failed:\n{1}", strSourceFile, ex);
                    Logger.Error("Return exitcode {0}", (int)ExitCode.ERROR_ERRORS_ENCOUNTERED);

                    return (int)ExitCode.ERROR_ERRORS_ENCOUNTERED;
                }

                Logger.Info("Return exitcode {0}", (int)ExitCode.ERROR_SUCCESS);
                return (int)ExitCode.ERROR_SUCCESS;

            }
        }


        #endregion

    }
}
