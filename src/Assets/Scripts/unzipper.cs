/*
 * Extracts a zip archive held in a byte array onto disk, either synchronously, on a background
 * thread polled from a coroutine, or as a single entry read back as text. Each entry point funnels
 * into Unzip_internal, which writes the files, records entry names in filePathsLst, and leaves a
 * summary in logTxt and any failure message in errTxt. LogResult then reports those strings.
 * Because they are static, they hold only the most recent extraction's values.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Cyvibex.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;


public class Unzipper {

  /// <summary>
  /// Summary of the last extraction, replaced at the end of each Unzip_internal call.
  /// </summary>
  public static string logTxt = "";
  /// <summary>
  /// Only written on failure, and only logged when the result passed to LogResult is false.
  /// </summary>
  public static string errTxt = "";


  public bool result = false;
  /// <summary>
  /// Names of entries that have a file name, in archive order, rebuilt on each extraction; an entry
  /// rejected by the folder check is still added.
  /// </summary>
  public static List<string> filePathsLst;


  /// <summary>
  /// On success the warning is skipped even if errTxt still holds text from an earlier call.
  /// </summary>
  public static void LogResult(bool res) {
    if (!res && !String.IsNullOrEmpty(errTxt)) {
      UnityEngine.Debug.LogWarning(errTxt);
    }
    Cyvibex.Utils.Dbg.Log(logTxt);
  }


  public static bool Unzip(byte[] bytes, string destinationDirectory, bool woDir = false) {
    bool zipSuccess = Unzip_internal(bytes, destinationDirectory, woDir);
    LogResult(zipSuccess);
    return zipSuccess;
  }


  /// <summary>
  /// Returns null when bytes are null or 4 bytes or fewer, when extraction fails, or when the first
  /// entry is a directory so no file is written.
  /// </summary>
  public static string UnzipOneFile(byte[] bytes) {
    string json = null;
    string destinationDirectory = Storage.tmpDirectory + "/tmp";
    const string aFileName = "unzip.tmp";
    bool zipSuccess = false;
    if (bytes != null && bytes.Length > 4) {
      zipSuccess = Unzip_internal(bytes, destinationDirectory, false, aFileName);
    }
    if (zipSuccess) {
      string path = destinationDirectory + "/" + aFileName;
      if (File.Exists(path)) {
        StreamReader sr = new StreamReader(path);
        json = sr.ReadToEnd();
        sr.Close();
        File.Delete(path);
      }
    }
    LogResult(zipSuccess);
    return json;
  }


  /// <summary>
  /// The caller must drive this coroutine and read result once it finishes; it yields one frame at
  /// a time until the worker thread sets isDone.
  /// </summary>
  public IEnumerator UnzipAsync(byte[] bytes, string destinationDirectory) {
    bool isDone = false;
    result = false;
    // This placeholder survives in logTxt only if Unzip_internal never reaches its summary line.
    logTxt = "UnzipAsync exited prematurely!!!"; errTxt = "";
    new Thread(() => {
      result = Unzip_internal(bytes, destinationDirectory);
      isDone = true;
    }).Start();

    while (!isDone) {
      yield return null;
    }

    LogResult(result);
  }


  public static bool Unzip_internal(byte[] bytes, string destinationDirectory, bool woDir = false, string aFileName = "") {
    // Entry names are decoded as UTF-8.
    ZipStrings.CodePage = System.Text.Encoding.UTF8.CodePage;
    ZipInputStream s = new ZipInputStream(new MemoryStream(bytes));

    ZipEntry theEntry;
    const int size = 4096;
    byte[] data = new byte[size];

    bool success = true;
    int filesReadCount = 0, bytesWritten = 0, readSize = 0;
    // With a fixed file name the do-while condition is false, so only the first entry is
    // processed.
    bool setAFileName = !String.IsNullOrEmpty(aFileName);
    filePathsLst = new List<string>();
    do {
      try {
        if ((theEntry = s.GetNextEntry()) == null) {
          break;
        }
        string filePath;
        string fileName = Path.GetFileName(theEntry.Name);
        // Directory entries have an empty file name and are skipped; folders are instead created
        // from each file's path below.
        if (!String.IsNullOrEmpty(fileName)) {
          filePathsLst.Add(theEntry.Name);
          // woDir flattens "a/b/c.txt" to "c.txt"; a non-empty aFileName overrides both.
          filePath = destinationDirectory + "/" + (setAFileName ? aFileName : (woDir ? fileName : theEntry.Name));
          // An entry such as "../x" that resolves outside destinationDirectory stops the whole
          // extraction before anything is created for it.
          if (!IsInsideFolder(filePath, destinationDirectory)) {
            errTxt = "Cannot unpack “" + theEntry.Name + "”, the path leads outside “" + destinationDirectory + "”.";
            success = false;
            break;
          }
          string dirName = Path.GetDirectoryName(filePath);
          if (!Directory.Exists(dirName)) {
            Directory.CreateDirectory(dirName);
          }
          using (FileStream streamWriter = File.Create(filePath)) {
            filesReadCount++;
            try {
              // Copies in 4096-byte chunks: a 10000-byte entry reads 4096, 4096, 1808, then 0 ends
              // the loop.
              while (true) {
                readSize = s.Read(data, 0, data.Length);
                if (readSize > 0) {
                  streamWriter.Write(data, 0, readSize);
                  bytesWritten += readSize;
                }
                else break;
              }
            }
            catch (IOException e) {
              errTxt = "Cannot unpack “" + fileName + "”, System.IO.IOException: “" + e.Message + "”.";
              if (File.Exists(filePath)) File.Delete(filePath);
              success = false;
              break;
            }
            catch (Exception e) {
              errTxt = "Some exception occurred while unpacking “" + fileName + "”, " + e.GetType().ToString() + ": “" + e.Message + "”.";
              success = false;
              break;
            }
          }
        }
      }
      catch (IOException e) {
        errTxt = "System.IO.IOException occurred while unpacking file from archive: “" + e.Message + "”.";
        success = false;
        break;
      }
      catch (Exception e) {
        errTxt = "Some exception occurred while unpacking file from archive: “" + e.Message + "”.";
        success = false;
        break;
      }
    } while (!setAFileName);
    logTxt = "Unzipped into " + bytesWritten.ToString() + " bytes of " + filesReadCount.ToString() + " files, success=" + success.ToString();
    return success;
  }


  private static bool IsInsideFolder(string filePath, string folder) {
    // The trailing "/" stops a sibling such as "out2/f" from matching folder "out"; the ordinal
    // comparison makes case matter.
    string baseFull = Path.GetFullPath(folder + "/");
    string full = Path.GetFullPath(filePath);
    return full.StartsWith(baseFull, StringComparison.Ordinal);
  }

}
