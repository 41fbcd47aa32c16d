using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZenriVel.DotNetShared;

public class DirectoryCopier : IDirectoryCopier
{
    private int copyCount;
    private int lastProgressValue;
    private int totalCopyCount;
    private readonly Func<Exception, Task<bool>> checkErrorFunc;

    public DirectoryCopier(Func<Exception, Task<bool>> checkErrorFunc)
    {
        this.checkErrorFunc = checkErrorFunc;
    }

    /// <summary>
    ///     Method to take input sourceDirName and copy all child files and folders
    ///     e.g ("C://Data","C://Backup")
    /// </summary>
    /// <param name="sourceDirName">Source folder names</param>
    /// <param name="destDirName">Target folder names</param>
    /// <param name="copySubDirs">Bool: Check for sub folders</param>
    /// <param name="skipDirs">Prevent copying sub dirs with these names</param>
    /// <param name="overwrite">Bool: Overwrites any existing files of the same name</param>
    /// <param name="progress"></param>
    /// <param name="token"></param>
    /// <returns>Task</returns>
    public async Task Copy(string sourceDirName, string destDirName, bool copySubDirs, string[] skipDirs, bool overwrite,
        IProgress<int> progress, CancellationToken token)
    {
        //Validation of source folder
        var dir = new DirectoryInfo(sourceDirName);
        // Checked before counting so a missing source fails before any folder is made.
        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException("Source directory does not exist or could not be found: "
                                                 + sourceDirName);
        }

        copyCount = 0;
        // The total is counted up front so progress can be a percentage; it must cover the same
        // files the copy visits.
        totalCopyCount = FileUtils.FileCount(sourceDirName, copySubDirs, skipDirs);
        // Starting at -1 lets the first 0% value still be reported.
        lastProgressValue = -1;

        await RecursiveCopy(dir, destDirName, copySubDirs, skipDirs, overwrite, progress, token);

        // Always reports 100 at the end, even after cancellation or skipped files.
        progress?.Report(100);
    }

    /// <summary>
    ///     Method to copy all child files and folders
    ///     Recursion is Used
    /// </summary>
    /// <param name="dir">Source directory</param>
    /// <param name="destDirName">Target folder names</param>
    /// <param name="copySubDirs">Bool: Check for sub folders</param>
    /// <param name="skipDirs">Prevent copying sub dirs with these names</param>
    /// <param name="overwrite">Bool: Overwrites any existing files of the same name</param>
    /// <param name="progress"></param>
    /// <param name="token"></param>
    /// <returns>Task</returns>
    private async Task RecursiveCopy(DirectoryInfo dir, string destDirName, bool copySubDirs, string[] skipDirs,
        bool overwrite, IProgress<int> progress, CancellationToken token)
    {
        //Create new folder with target folder name parameter
        if (!Directory.Exists(destDirName))
            Directory.CreateDirectory(destDirName);

        //Copy all files from the directory to new folder
        var files = dir.GetFiles();
        foreach (var file in files)
        {
            // Cancellation stops quietly between files; it does not throw.
            if (token.IsCancellationRequested) break;

            var dest = Path.Combine(destDirName, file.Name);

            //Overwrite check
            if (!File.Exists(dest) | overwrite)
            {
                try
                {
                    // Failures go to the callback; if it returns true the file is counted as done
                    // and copying goes on, otherwise the error is rethrown.
                    file.CopyTo(dest, overwrite);
                }
                catch (Exception e)
                {
                    var handled = false;
                    if (checkErrorFunc != null)
                        handled = await checkErrorFunc(e);

                    if (!handled) throw;
                }

                copyCount++;
                if (progress != null)
                {
                    // Each report is higher than the last, e.g. 3 of 7 files gives 42 then 4 gives
                    // 57; a zero total would divide by zero.
                    var curProgressValue = copyCount * 100 / totalCopyCount;
                    // Skipped existing files are not counted, so the percentage can stay below 100
                    // until the final report.
                    if (curProgressValue > lastProgressValue)
                    {
                        lastProgressValue = curProgressValue;
                        progress.Report(curProgressValue);
                    }
                }
            }
        }

        //Copy all sub folders from the directory to new folder
        if (copySubDirs)
        {
            var subDirs = dir.GetDirectories();
            foreach (var subDir in subDirs)
            {
                if (token.IsCancellationRequested) break;

                if (skipDirs != null && skipDirs.Contains(subDir.Name))
                    continue;

                var dest = Path.Combine(destDirName, subDir.Name);
                // Skip names only apply at the top level; deeper folders are always copied whole,
                // with recursion forced on.
                await RecursiveCopy(subDir, dest, true, null, overwrite, progress, token);
            }
        }
    }
}
