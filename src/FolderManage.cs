/*
 * Copies or deletes a folder tree on a background thread, using BGWorker for events. Each
 * constructor counts every file in the tree first, so that progress can be reported as a running
 * count out of that total. A recursive helper walks the tree depth-first and shares one counter
 * through a ref parameter. Exceptions inside DoWork are caught and sent to Failed, so the base
 * completion handler does not see them as an Error.
 */
using System;
using System.ComponentModel;

namespace RalleRa
{
    internal class FolderCopyWorkController : BGWorker
    {
        private readonly string SourceFolderPath;
        private readonly string DestinationFolderPath;
        public readonly int FilesCount;

        public static int FileCount(string folderPath)
        {
            // Counts files in all subfolders, and throws DirectoryNotFoundException when the path
            // does not exist.
            return System.IO.Directory.GetFiles(folderPath, "*", System.IO.SearchOption.AllDirectories).Length;
        }
        public FolderCopyWorkController(string sourceFolderPath, string destinationFolderPath)
        {
            SourceFolderPath = sourceFolderPath;
            DestinationFolderPath = destinationFolderPath;
            // The file count runs here, so a source missing at construction throws before
            // Worker_DoWork's existence check can run.
            FilesCount = FileCount(sourceFolderPath);
        }

        public override void Worker_DoWork(object sender, DoWorkEventArgs eventArgs)
        {
            if (!System.IO.Directory.Exists(SourceFolderPath))
            {
                Failed("Directory Empty");
                return;
            }
            int filesCopied = 0;
            try
            {
                // BackgroundWorker passes itself as sender, which makes this cast hold.
                this.CopyFolder(SourceFolderPath, DestinationFolderPath, ref filesCopied,(BackgroundWorker)sender);

                // Only while eventArgs.Cancel is false is Completed raised with the final count.
                if(!eventArgs.Cancel)
                {
                    Completed(filesCopied);
                }
            }
            catch (Exception ex)
            {
                Failed(ex.Message);
            }
        }

        private void FolderCopyWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs eventArgs)
        {
            System.Windows.MessageBox.Show($"폴더 복사가 완료되었습니다. 복사된 파일 수: {eventArgs.Result} 개");
        }

        private void CopyFolder(string sourceFolder, string destinationFolder, ref int filesCopied,BackgroundWorker worker)
        {
            // 대상 폴더가 존재하지 않으면 생성
            if (!System.IO.Directory.Exists(destinationFolder))
            {
                // CreateDirectory also creates any missing parent folders.
                System.IO.Directory.CreateDirectory(destinationFolder);
            }

            // 소스 폴더의 모든 파일 복사
            foreach (string file in System.IO.Directory.GetFiles(sourceFolder))
            {
                string destFile = System.IO.Path.Combine(destinationFolder, System.IO.Path.GetFileName(file));
                // Overwriting replaces a file that already exists at the target instead of
                // throwing IOException.
                System.IO.File.Copy(file, destFile, true); // true는 덮어쓰기를 의미
                filesCopied += 1;

                // The first argument is the running count rather than a percentage, so the 3rd of
                // 10 files reports 3 with ProgressChanged(3, 10).
                worker.ReportProgress(filesCopied, new ProgressChanged(filesCopied, this.FilesCount));
            }

            // 소스 폴더의 모든 디렉토리 복사 (재귀적으로)
            foreach (string dir in System.IO.Directory.GetDirectories(sourceFolder))
            {
                // GetFileName returns the last path segment, so C:\src\sub is copied to
                // destination\sub.
                string destDir = System.IO.Path.Combine(destinationFolder, System.IO.Path.GetFileName(dir));
                // Passing the counter by ref keeps the numbering continuous across subfolders, and
                // a folder's own files are copied before its subfolders.
                this.CopyFolder(dir, destDir, ref filesCopied , worker );
            }
        }
    }

    internal class FolderDeleteWorkController : BGWorker
    {
        private readonly string FolderPath;
        public readonly int FilesCount;
        public static int FileCount(string folderPath)
        {
            // Throws DirectoryNotFoundException when the path does not exist, which makes the
            // constructor throw.
            return System.IO.Directory.GetFiles(folderPath, "*", System.IO.SearchOption.AllDirectories).Length;
        }
        public FolderDeleteWorkController(string folderPath)
        {
            FolderPath = folderPath;
            FilesCount = FileCount(FolderPath);
        }

        public override void Worker_DoWork(object sender, DoWorkEventArgs eventArgs)
        {
            int filesDeleted = 0;
            try
            {
                this.DeleteFolder(FolderPath, ref filesDeleted , (BackgroundWorker)sender , eventArgs);

                if (!eventArgs.Cancel)
                {
                    Completed(filesDeleted);
                }
            }
            catch (Exception ex)
            {
                Failed(ex.Message);
            }
        }

        private void DeleteFolder(string folderPath,ref int count,BackgroundWorker worker,DoWorkEventArgs e)
        {
            // Both lists are taken before anything in this folder is deleted.
            string[] fileList = System.IO.Directory.GetFiles(folderPath);
            string[] folderList = System.IO.Directory.GetDirectories(folderPath);

            foreach (string fileName in fileList)
            {
                // Any attribute other than Normal, such as ReadOnly, is reset first, because
                // File.Delete throws UnauthorizedAccessException on read-only files.
                if (System.IO.File.GetAttributes(fileName) != System.IO.FileAttributes.Normal) System.IO.File.SetAttributes(fileName, System.IO.FileAttributes.Normal);
                System.IO.File.Delete(fileName);
                count += 1;
                // Reports the running count out of FilesCount, in the same way as the copy worker.
                worker.ReportProgress(count , new ProgressChanged(count, FilesCount));
            }

            foreach (string folderName in folderList)
            {
                // Subfolders are emptied and removed first, which leaves this folder empty for the
                // non-recursive delete below.
                DeleteFolder(folderName,ref count,worker,e);
            }

            // Directory.Delete without the recursive flag throws IOException if anything remains,
            // and it also removes the root folder that was passed in.
            System.IO.Directory.Delete(folderPath);
        }
    }
}
