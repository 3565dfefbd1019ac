/*
 * Deletes archive image files dated before a cutoff, then removes directories left empty,
 * reporting progress and problems through caller-supplied callbacks. GetFilesToDelete parses a
 * date from each archive image name and queues the files with no date or an earlier one.
 * DeleteImageFiles drains that queue. When it needs an answer or a delete fails, it returns, and
 * the callback's continuation re-enters it, so the queue and count persist across calls. OnSuccess
 * reports the total and resets that state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using Common;

namespace ToolControlOperations.FileManagement
{
    public class ArchiveImageDataRetention
    {
        public class ArchiveImageData
        {
            public FileInfo Fi { get; private set; }
            public DateTime? FileDate { get; private set; }

            public ArchiveImageData(FileInfo fi, DateTime? fileDate)
            {
                Fi = fi;
                FileDate = fileDate;
            }
        }

        /// <summary>
        /// Null means not loaded yet, or reset by OnSuccess, and in either case DeleteImageFiles
        /// reloads the list.
        /// </summary>
        Queue<ArchiveImageData> mFilesToDelete = null;
        readonly DateTime mDeleteTime;
        readonly Action<int> mUpdateCallback;
        /// <summary>
        /// Receives a prompt and must call the continuation with the yes or no answer.
        /// </summary>
        readonly Action<string, Action<bool>> mQuestionCallback;
        /// <summary>
        /// Receives text, an optional continuation and a flag. In the calls below the flag is false
        /// exactly when a continuation is passed.
        /// </summary>
        readonly Action<string, Action, bool> mMessageCallback;
        /// <summary>
        /// Running total across re-entrant calls, passed to the update callback and cleared by
        /// OnSuccess.
        /// </summary>
        int mNumDeleted = 0;

        public ArchiveImageDataRetention(DateTime deleteTime, 
                                         Action<int> updateCallback, 
                                         Action<string, Action<bool>> questionCallback, 
                                         Action<string, Action, bool> messageCallback)
        {
            this.mDeleteTime = deleteTime;
            this.mUpdateCallback = updateCallback;
            this.mQuestionCallback = questionCallback;
            this.mMessageCallback = messageCallback;
        }

        /// <summary>
        /// Silent mode: no progress reporting, every question answered no, and continuations run
        /// without showing anything.
        /// </summary>
        public ArchiveImageDataRetention(DateTime deleteTime)
        {
            mDeleteTime = deleteTime;
            mUpdateCallback = _ => { };
            mQuestionCallback = SilentQuestionCallback;
            mMessageCallback = SilentMessageCallback;
        }

        /// <summary>
        /// Answering no on a background task means undated or read-only files are skipped and
        /// deletion continues through OnDeleteFileAnyway.
        /// </summary>
        void SilentQuestionCallback(string e, Action<bool> callback)
        {
            Task.Run(() => callback(false));
        }

        /// <summary>
        /// Ignores the text and flag and runs any continuation on a background task rather than
        /// inline.
        /// </summary>
        void SilentMessageCallback(string e, Action callback, bool __)
        {
            if (callback != null)
                Task.Run(callback);
        }


        /// <summary>
        /// Returns the filtered list and refills the queue from it. On any caught exception it
        /// logs, reports through the message callback and returns null, leaving the queue
        /// unchanged.
        /// </summary>
        public List<ArchiveImageData> GetFilesToDelete()
        {
            try
            {
                List<ArchiveImageData> result = ArchiveImageFileOps.GetAllArchiveImageNames().
                                        Select(x => {
                                                     var fi = new FileInfo(x);
                                                     var dt = ArchiveImageFileOps.GetDateFromArchiveImageFileName(fi.Name);
                                                     return new ArchiveImageData(fi, dt);
                                                    }).
                                        Where(x => !x.FileDate.HasValue || x.FileDate < mDeleteTime ).
                                        ToList();
               mFilesToDelete = new Queue<ArchiveImageData>(result);
               return result;
            }
            catch (IOException e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                Log.Write(e.Message);
                mMessageCallback($"{GUIStrings.Error}: {GUIStrings.Directory} {GUIStrings.NotDefined}", null, true);
            }
            catch (IOException e) when (e is PathTooLongException)
            {
                Log.Write(e.Message);
                mMessageCallback($"{GUIStrings.Error}: {GUIStrings.Directory} {GUIStrings.PathTooLong}", null, true);
            }
            catch (IOException e)
            {
                Log.Write(e);
                mMessageCallback($"{GUIStrings.Error}: {GUIStrings.FileServerPath} {GUIStrings.NotAvailable}", null, true);
            }
            
            catch (UnauthorizedAccessException e)
            {
                Log.Write(e);
                mMessageCallback($"{GUIStrings.Error}: {GUIStrings.FileServerPath} {GUIStrings.NotAvailable}", null, true);
            }
            catch (Exception e)
            {
                var ci = new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.GUI_DeleteArchiveImages_Load, e.Message);
                Log.Write(Log.Type.ERROR, $"{ci.DevInfo()}: {e}");
                // The ?? passes an empty string if DevInfo yields null.
                mMessageCallback(ci.DevInfo() ?? "", null, true);
            }

            return null;
        }

        /// <summary>
        /// Each call continues from the queue's current position, so re-entering after a prompt or
        /// failure picks up with the next file.
        /// </summary>
        public void DeleteImageFiles()
        {
            // load the queue if not yet done
            if (mFilesToDelete == null)
            {
                GetFilesToDelete();
                // Still null after loading means listing failed and has already been reported.
                if (mFilesToDelete == null)
                    return;
            }
            while (mFilesToDelete.Count > 0)
            {
                var toDelete = mFilesToDelete.Dequeue();
                var fi = toDelete.Fi;
                // An undated file is never deleted here. Processing stops and resumes in
                // OnDeleteFileAnyway, which deletes it only on a yes.
                if (!toDelete.FileDate.HasValue)
                {
                    mQuestionCallback($"{fi.Name}: {GUIStrings.DeleteNonImageFile}", ans => OnDeleteFileAnyway(ans, fi));
                    return;
                }                
                // DeleteFile has already raised a message or question whose continuation resumes
                // this loop.
                if (!DeleteFile(fi))
                    return;
            }

            // Reached only after the queue is fully drained.
            var emptyDirs = CleanUpEmptyDirs();
            if(emptyDirs.Count > 0)
            {
                // Joins the phrase for each collected error with commas, then passes OnSuccess as
                // the continuation so the success summary still follows the warning.
                var msg = new StringBuilder($"{GUIStrings.Warning}, {GUIStrings.UnableToDeleteEmptyDirs}:");
                AddExceptionToErrorMessage(msg, emptyDirs[0]);
                foreach (var dir in emptyDirs.Skip(1))
                {
                    msg.Append(", ");
                    AddExceptionToErrorMessage(msg, dir);
                }
                mMessageCallback(msg.ToString(), OnSuccess, false);
                return;
            }
            OnSuccess();
        }

        /// <summary>
        /// Returns true after deleting and reporting the new count. On a handled failure it returns
        /// false after raising a prompt whose continuation resumes deletion. The file has already
        /// left the queue, so it is skipped unless the read-only answer retries it.
        /// </summary>
        bool DeleteFile(FileInfo fi)
        {
            try
            {
                fi.Delete();
                mNumDeleted++;
                mUpdateCallback(mNumDeleted);
                return true;
            }
            catch (DirectoryNotFoundException e)
            {
                Log.Write(e);
                mMessageCallback($"{fi.Name}: {GUIStrings.DirectoryNotFound}", DeleteImageFiles, false);
            }
            catch (IOException e)
            {
                Log.Write(e);
                mMessageCallback($"{fi.Name}: {GUIStrings.FileInUse}", DeleteImageFiles, false);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Write(e);
                mQuestionCallback($"{fi.Name}: {GUIStrings.ReadOnly}", ans => OnDeleteFileAnyway(ans, fi));
            }

            return false;
        }

        /// <summary>
        /// On yes the read-only flag is cleared and the delete retried. If that fails again,
        /// DeleteFile has prompted once more, so this returns. On no the file is skipped, and
        /// either way the queue then continues.
        /// </summary>
        void OnDeleteFileAnyway(bool answer, FileInfo fi)
        {
            if (answer)
            {
                fi.IsReadOnly = false;
                if (!DeleteFile(fi))
                    return;
            }
            DeleteImageFiles();
        }

        /// <summary>
        /// Clearing the count and the queue makes the next DeleteImageFiles call list files afresh.
        /// </summary>
        void OnSuccess()
        {
            Log.Write($"Completed removal of {mNumDeleted} archive image files");
            mMessageCallback($"{GUIStrings.Success}: {GUIStrings.Deleted} ({mNumDeleted})", null, true);
            mNumDeleted = 0;
            mFilesToDelete = null;
        }

        /// <summary>
        /// Recurses depth-first and deletes each directory that has no files or subdirectories
        /// after its children are processed, so nested empty chains are removed bottom-up. The
        /// shared errors list gets one entry per typed failure kind, while a general IOException or
        /// other exception is added only when the list is still empty. A failure skips the
        /// remaining directories at that level.
        /// </summary>
        List<Exception> CleanUpEmptyDirs(List<Exception> errors = null, string path = null)
        {
            if(errors == null)
            {
                errors = new List<Exception>();
            }
            try
            {
                // A null path marks the top-level call, which starts from the archive image
                // directory.
                foreach (var dir in Directory.GetDirectories(path ?? new FileTypesLocator(FileTypes.ArchiveImage, false).Directory))
                {
                    CleanUpEmptyDirs(errors, dir);
                    if (Directory.GetFiles(dir).Length == 0 && Directory.GetDirectories(dir).Length == 0)
                        Directory.Delete(dir);
                }
            }            
            catch (IOException e) when (e is FileNotFoundException)
            {
                Log.Write(e);
                if(errors.Where(x => x is FileNotFoundException).FirstOrDefault() == null)
                    errors.Add(e);
            }
            catch (IOException e) when (e is DirectoryNotFoundException)
            {
                Log.Write(e);
                if (errors.Where(x => x is DirectoryNotFoundException).FirstOrDefault() == null)
                    errors.Add(e);
            }
            catch (IOException e) when (e is PathTooLongException)
            {
                Log.Write(e);
                if (errors.Where(x => x is PathTooLongException).FirstOrDefault() == null)
                    errors.Add(e);
            }            
            catch (IOException e)
            {
                Log.Write(e);
                if (errors.Where(x => x != null).FirstOrDefault() == null)
                    errors.Add(e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Write(e);
                if (errors.Where(x => x is UnauthorizedAccessException).FirstOrDefault() == null)
                    errors.Add(e);
            }
            catch (Exception e)
            {
                Log.Write(e);
                if (errors.Where(x => x != null).FirstOrDefault() == null)
                    errors.Add(e);
            }

            return errors;
        }

        /// <summary>
        /// Maps an exception to a short localized phrase. Anything unmatched, such as a general
        /// IOException, reads as the file server path being unavailable.
        /// </summary>
        void AddExceptionToErrorMessage(StringBuilder msg, Exception ex)
        {
            if (ex is FileNotFoundException)
            {
                msg.Append($"{GUIStrings.Files} {GUIStrings.NotDefined}");
            }
            else if (ex is DirectoryNotFoundException)
            {
                msg.Append($"{GUIStrings.Directory} {GUIStrings.NotDefined}");
            }
            else if (ex is PathTooLongException)
            {
                msg.Append($"{GUIStrings.Directory} {GUIStrings.PathTooLong}");
            }
            else if (ex is UnauthorizedAccessException)
            {
                msg.Append($"{GUIStrings.Directory} {GUIStrings.ReadOnly}");
            }
            else
            {
                msg.Append($"{GUIStrings.FileServerPath} {GUIStrings.NotAvailable}");
            }
        }
    }
}
