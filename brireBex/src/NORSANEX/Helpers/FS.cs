/*
 * Looks up shell icons and file-type names through shell32, and also deletes, copies and sizes
 * directories recursively. Lookups by extension create an empty temporary file with a GUID name
 * and that extension, pass it to the path-based methods, then delete it. Their results are cached
 * in two static dictionaries. Icons can be converted to WPF ImageSource for display. Failures are
 * swallowed and become fallback values: the question-mark system icon, an empty string, or 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using NORSANEX.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace NORSANEX.Helpers
{
    public class FS
    {
        public enum ShellIconSize
        {
            Small,
            Large,
            ExtraLarge,
            System,
            Jumbo
        }

        /// <summary>
        /// Type names keyed by the extension exactly as passed, so ".txt" and ".TXT" are separate
        /// entries.
        /// </summary>
        static Dictionary<string, string> _FileTypes = new Dictionary<string, string>();

        /// <summary>
        /// Icons keyed by the extension followed by the size name; for example, ".txt" with Small
        /// gives ".txtSmall". A cached Icon is handed out as the same instance to every caller.
        /// </summary>
        static Dictionary<string, Icon> _FileIcons = new Dictionary<string, Icon>();

        /// <summary>
        /// Returns the cached icon when there is one; otherwise it asks the shell about a throwaway
        /// file with this extension. Any exception, including failure to create the temp file,
        /// returns SystemIcons.Question without touching the cache.
        /// </summary>
        public static Icon IconForFileExtension(string fileExtension, ShellIconSize iconSize, uint fileAttribute = 0x00000080)
        {
            try
            {
                if (_FileIcons.ContainsKey(fileExtension + iconSize.ToString()))
                    return _FileIcons[fileExtension + iconSize.ToString()];

                // The GUID keeps file names unique across lookups; only the extension matters to
                // the shell.
                string tempFilePath = Path.GetTempPath() + Guid.NewGuid().ToString() + fileExtension;
                File.Create(tempFilePath).Close();

                var icon = IconForPath(tempFilePath, iconSize, fileAttribute);
                if (icon != null)
                    _FileIcons.Add(fileExtension + iconSize.ToString(), icon);
                File.Delete(tempFilePath);
                return icon;
            }
            catch
            {
                return SystemIcons.Question;
            }
        }

        /// <summary>
        /// The Icon is not disposed here, because it may be the cached instance that later calls
        /// return.
        /// </summary>
        public static ImageSource ImageSourceForFileExtension(string fileExtension, ShellIconSize iconSize, uint fileAttribute = 0x00000080)
        {
            var icon = IconForFileExtension(fileExtension, iconSize, fileAttribute);
            if (icon != null)
                return icon.ConvertToImageSource();

            return null;
        }

        /// <summary>
        /// Uses the same temp-file approach as IconForFileExtension, but asks for the shell's type
        /// name. On an exception it returns an empty string and caches nothing.
        /// </summary>
        public static string FileTypeForExtension(string fileExtension)
        {
            try
            {
                if (_FileTypes.ContainsKey(fileExtension))
                    return _FileTypes[fileExtension];

                string path = Path.GetTempPath() + Guid.NewGuid().ToString() + fileExtension;
                File.Create(path).Close();

                var type = FileTypeForPath(path);
                _FileTypes.Add(fileExtension, type);
                File.Delete(path);
                return type;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Small, Large and System icons come back directly in shinfo.hIcon. ExtraLarge and Jumbo
        /// need the system image index, then a lookup in the matching system image list.
        /// SHGFI_USEFILEATTRIBUTES makes the shell answer from the name and the given attribute, so
        /// the path need not exist. The result is a managed copy, or SystemIcons.Question when no
        /// handle is obtained or anything throws.
        /// </summary>
        public static Icon IconForPath(string path, ShellIconSize size, uint attribute = 0x00000080)
        {
            try
            {
                // On XP the two largest sizes fall back to Large.
                if (size == ShellIconSize.Jumbo || size == ShellIconSize.ExtraLarge)
                {
                    if (NORSANEX.CSharp.Windows.Application.IsWinXP())
                        size = ShellIconSize.Large;
                }

                IntPtr hNewIcon;
                var shinfo = new Shell32.SHFILEINFO();

                bool useIconList = false;

                uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_LINKOVERLAY | Shell32.SHGFI_USEFILEATTRIBUTES;
                switch (size)
                {
                    case ShellIconSize.Small:
                        flags |= Shell32.SHGFI_SMALLICON;
                        break;
                    case ShellIconSize.Large:
                        flags |= Shell32.SHGFI_LARGEICON;
                        break;
                    case ShellIconSize.System:
                        flags |= Shell32.SHGFI_SHELLICONSIZE;
                        break;
                    default:
                        flags |= Shell32.SHGFI_SYSICONINDEX;
                        useIconList = true;
                        break;
                }

                Shell32.SHGetFileInfo(path, attribute, ref shinfo, (uint)Marshal.SizeOf(shinfo), flags);


                if (!useIconList)
                {
                    hNewIcon = shinfo.hIcon;
                }
                else
                {
                    // Interface identifier passed to SHGetImageList, naming the interface of the
                    // image list it returns.
                    var imageListInterfaceId = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
                    IntPtr imgList;
                    Shell32.SHGetImageList(size == ShellIconSize.Jumbo ? Shell32.SHIL_JUMBO : Shell32.SHIL_EXTRALARGE,
                                           ref imageListInterfaceId,
                                           out imgList);


                    // This handle belongs to the method and is destroyed after it is copied below.
                    hNewIcon = COMCTL32.ImageList_GetIcon(imgList, shinfo.iIcon, 0);

                    // SHGFI_ICON was also requested, so the shell may have created a handle that
                    // this path does not use; it is released here.
                    if (shinfo.hIcon != System.IntPtr.Zero)
                        User32.DestroyIcon(shinfo.hIcon);
                }


                if (hNewIcon != System.IntPtr.Zero)
                {
                    // Icon.FromHandle does not take ownership of the handle. The clone gives an
                    // independent managed icon before the native handle is destroyed.
                    var res = System.Drawing.Icon.FromHandle(hNewIcon);
                    var ret = res.Clone() as Icon;
                    res.Dispose();
                    User32.DestroyIcon(hNewIcon);
                    return ret;
                }
            }
            catch
            {
            }
            return System.Drawing.SystemIcons.Question;
        }

        public static ImageSource ImageSourceForPath(string path, ShellIconSize size, uint attribute = 0x00000080)
        {
            var icon = IconForPath(path, size, attribute);
            return (icon != null) ? icon.ConvertToImageSource() : null;
        }

        /// <summary>
        /// The directory attribute makes the shell return a folder icon for the path.
        /// </summary>
        public static Icon IconForDirectory(string path, ShellIconSize size)
        {
            return IconForPath(path, size, Shell32.FILE_ATTRIBUTE_DIRECTORY);
        }

        /// <summary>
        /// Disposes the intermediate Icon once it has been converted.
        /// </summary>
        public static ImageSource ImageSourceForDirectory(string path, ShellIconSize size)
        {
            var icon = IconForPath(path, size, Shell32.FILE_ATTRIBUTE_DIRECTORY);
            if (icon != null)
            {
                var source = icon.ConvertToImageSource();
                icon.Dispose();
                return source;
            }
            return null;
        }

        /// <summary>
        /// Returns the shell's type description for the path, or an empty string if anything
        /// throws.
        /// </summary>
        public static string FileTypeForPath(string path, uint attribute = 0x00000080)
        {
            try
            {
                var shinfo = new Shell32.SHFILEINFO();

                Shell32.SHGetFileInfo(path, attribute, ref shinfo, (uint)Marshal.SizeOf(shinfo), Shell32.SHGFI_USEFILEATTRIBUTES | Shell32.SHGFI_TYPENAME);

                return shinfo.szTypeName;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Deletes depth-first. Files are first set to Normal so attributes such as read-only do
        /// not block File.Delete, subfolders are emptied recursively, and then the now-empty folder
        /// is removed non-recursively. Any exception stops the current level silently and leaves
        /// whatever remains.
        /// </summary>
        public static void DeleteDirectory( string path )
        {
            try
            {
                var files = Directory.GetFiles(path);
                var dirs = Directory.GetDirectories(path);
                foreach (var file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                foreach (var d in dirs)
                {
                    DeleteDirectory(d);
                }
                Directory.Delete(path, false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds the source tree under targetPath by replacing the source prefix in each path;
        /// for example, source C:\a and target D:\b map C:\a\x\f.txt to D:\b\x\f.txt. Directories
        /// are created before files so every copy has a parent folder. Existing files are
        /// overwritten and each copy gets Normal attributes. An exception ends the copy partway,
        /// with nothing reported.
        /// </summary>
        public static void CopyDirectory( string sourcePath, string targetPath )
        {
            try
            {
                //Now Create all of the directories
                Directory.CreateDirectory(targetPath);

                foreach ( var originalSubDir in Directory.GetDirectories( sourcePath, "*", SearchOption.AllDirectories ) )
                    Directory.CreateDirectory(originalSubDir.Replace(sourcePath, targetPath));

                //Copy all the files
                foreach ( var originalFile in Directory.GetFiles( sourcePath, "*.*", SearchOption.AllDirectories ) )
                {
                    var newFile = originalFile.Replace(sourcePath, targetPath);
                    File.Copy(originalFile, newFile, true);
                    File.SetAttributes(newFile, FileAttributes.Normal);
                }

            }
            catch { }
        }

        /// <summary>
        /// Reads length bytes from unmanaged memory and decodes them as a UTF-8 path, then sums the
        /// sizes of every file beneath it. Any failure returns 0, and so does a tree with no files.
        /// </summary>
        public static long GetDirectorySize(IntPtr path, int length)
        {
            try
            {
                byte[] data = new byte[length];
                Marshal.Copy(path, data, 0, length);
                var dir = new DirectoryInfo(System.Text.Encoding.UTF8.GetString(data));
                return dir.GetFiles("*", System.IO.SearchOption.AllDirectories).Sum(file => file.Length);
            }
            catch
            {
                return 0;
            }
        }
    }
}
