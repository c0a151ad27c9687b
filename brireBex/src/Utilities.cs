/*
 * Static helpers with no state of their own: they format byte counts, load WPF images from bytes,
 * streams, the executable's folder or pack resources, compare file headers with byte signatures,
 * build file dialog filters, find unused numbered file names, turn key names into titles, join
 * lists with an Oxford comma, compare dotted version strings, adjust URIs and send files to the
 * Recycle Bin. Only a few methods call each other: byte arrays and resource streams are decoded by
 * BitmapImageFromStream, the bundle image helpers build on GetBundleUri, and the signature checks
 * read through ReadFirstBytes. The three Oxford comma joins share one connector lookup. Recycle
 * calls the shell's SHFileOperation through P/Invoke and turns any failure into an exception,
 * which the library-replace path in ProfileDocumentBundled catches before it writes anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using NORSANEX.AttributedString;

namespace brireBex
{
    /// <summary>
    /// Being a static, non-nested class is what lets it hold the extension methods for Uri and List
    /// further down.
    /// </summary>
    static class Utilities
    {
        /// <summary>
        /// Mirrors the native file-operation structure field for field. Sequential layout and this
        /// field order must match it, and CharSet.Auto must agree with the DllImport below so the
        /// string fields are marshalled at the same character width as the entry point that is
        /// called.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct SHFILEOPSTRUCT
        {
            /// <summary>
            /// Recycle never sets this, so it stays IntPtr.Zero and the operation has no owner
            /// window.
            /// </summary>
            public IntPtr hwnd;
            public uint wFunc;
            /// <summary>
            /// The shell reads this as a list of paths ended by an empty entry, so a single path
            /// needs an extra terminator of its own.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pFrom;
            /// <summary>
            /// Left null by Recycle, because a delete has no destination.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pTo;
            /// <summary>
            /// ushort matches the width of the native flags field; a wider type would shift every
            /// field after it.
            /// </summary>
            public ushort fFlags;
            /// <summary>
            /// Written back by the shell. Because the struct is passed by ref, Recycle can read it
            /// after the call returns.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            /// <summary>
            /// Neither this field nor the progress title below is set by Recycle, so both go over
            /// as null or zero.
            /// </summary>
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszProgressTitle;
        }

        /// <summary>
        /// Operation code and flag bits combined into the struct by Recycle. With the no-error-UI
        /// bit, a problem comes back as a nonzero return code and not as a shell dialog.
        /// </summary>
        const uint FO_DELETE = 0x0003;
        const ushort FOF_ALLOWUNDO = 0x0040;
        const ushort FOF_NOCONFIRMATION = 0x0010;
        const ushort FOF_SILENT = 0x0004;
        const ushort FOF_NOERRORUI = 0x0400;

        /// <summary>
        /// The ref parameter lets the native call write results back into the caller's struct.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        public static string BytesCountFormat(long byteCount)
        {
            // Seven units cover long's range: 1024^6 is the largest power below long.MaxValue, so
            // place never passes 6.
            string[] suffix = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB
            // Zero is handled first because Math.Log(0, 1024) is negative infinity, which cannot
            // become a valid suffix index.
            if (byteCount == 0)
                return "0" + suffix[0];
            long bytes = Math.Abs(byteCount);
            // Example: 1536 gives log1024 ≈ 1.06, place 1, num 1.5, result "1.5KB".
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            // Rounding to one decimal can reach the next unit's threshold: 1048575 gives place 1
            // and 1023.999, which rounds to 1024.0 and prints "1024KB". The "#.##" format drops a
            // zero fraction, so 512 gives "512B" and 2048 gives "2KB".
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            // Sign is reapplied after formatting the magnitude, so -2048 gives "-2KB".
            return (num * Math.Sign(byteCount)).ToString("#.##") + suffix[place];
        }

        /// <summary>
        /// The MemoryStream is not disposed here; OnLoad caching in BitmapImageFromStream has
        /// already decoded everything by the time this returns.
        /// </summary>
        public static BitmapImage? BitmapImageFromByteArray(byte[] byteArray)
        {
            var stream = new MemoryStream(byteArray);
            return BitmapImageFromStream(stream);
        }

        public static BitmapImage? BitmapImageFromStream(Stream stream)
        {
            // Any decode or format failure inside BeginInit/EndInit becomes a null result, so
            // callers only need to check for null.
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the image stays usable after
                // the stream goes away.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                return image;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Looks for the image in the Images folder beside the executable and returns null when no
        /// file exists there.
        /// </summary>
        public static BitmapImage? LoadBundleImage(string imageName)
        {
            Uri? fileUri = GetBundleImageUri(imageName);
            if (File.Exists(fileUri.LocalPath))
                return new BitmapImage(fileUri);
            else
                return null;
        }

        public static Uri? GetBundleImageUri(string imageName)
        {
            // Trailing backslash makes "Images" a folder base for the relative image name; without
            // it the name would replace "Images".
            var imagesPath = new Uri(GetBundleUri(), "Images\\");
            try
            {
                // An image name that cannot form a URI makes the constructor throw, and that is
                // returned as null.
                var imageUri = new Uri(imagesPath, imageName);
                return imageUri;
            }
            catch
            {
                return null;
            }
        }

        public static BitmapImage? LoadResourceImageByName(string name)
        {
            // Resolves the name under the application's Resources folder in pack URI form, then
            // decodes through BitmapImageFromStream.
            Stream? imageStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Resources/" + name)).Stream;
            if (imageStream != null)
                return Utilities.BitmapImageFromStream(imageStream);
            
            return null;
        }

        public static Uri GetBundleUri()
        {
            // Uses the main module of the running process, so the folder is the one that holds the
            // executable.
            var dir = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName);
            // Adds a separator only when missing, so the result can act as a base URI for relative
            // paths.
            if (!dir?.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ?? false)
            {
                dir += System.IO.Path.DirectorySeparatorChar;
            }
            // An absolute Windows path becomes a file: URI, and with the trailing separator new
            // Uri(base, name) resolves inside that folder.
            return new Uri(dir);
        }

        /// <summary>
        /// Compares exactly as many leading bytes as the signature holds.
        /// </summary>
        public static bool IsFileHavingSignature(Uri fileUri, byte[] comparedSignature)
        {
            var signatureToCompare = ReadFirstBytes(comparedSignature.Count(), fileUri);
            if (signatureToCompare == null) { return false; }
            if (signatureToCompare.SequenceEqual(comparedSignature)) { return true; }
            else { return false; }
        }

        /// <summary>
        /// Stops at the first signature that matches and opens the file again for each one; an
        /// empty list gives false.
        /// </summary>
        public static bool IsFileHavingAnySignature(Uri fileUri, List<byte[]> comparedSignatures)
        {
            foreach (var comparedSignature in comparedSignatures)
            {
                if (IsFileHavingSignature(fileUri, comparedSignature))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only a failing Read returns null. The FileStream is opened outside the try, so a file
        /// that cannot be opened throws to the caller.
        /// </summary>
        public static List<byte>? ReadFirstBytes(int size, Uri fileUri)
        {
            var fileStream = new FileStream(fileUri.LocalPath, FileMode.Open, FileAccess.Read);
            var bytesToRead = size;
            // Reads at most the file length, so a file shorter than the signature yields fewer
            // bytes and fails the SequenceEqual check.
            if (size > fileStream.Length)
            {
                bytesToRead = (int)fileStream.Length;
            }
            byte[] bytes = new byte[bytesToRead];
            try
            {
                fileStream.Read(bytes, 0, bytesToRead);
            }
            catch
            {
                return null;
            }
            finally
            {
                // The finally block closes the stream on both the normal and the null return
                // paths.
                fileStream.Close();
            }
            return bytes.ToList();
        }

        public static string ComposeFilterString(List<string> fileExtensions, string? fileTypeTitle = null)
        {
            var extensions = new List<string>();
            foreach (var ext in fileExtensions)
            {
                // Extensions are expected without a dot, because "*." is added here.
                extensions.Add(string.Format("*.{0}", ext));
            }
            var filterString = string.Join(";", extensions);
            // When the caller passes no title, a generic localized "allowed" label is used.
            fileTypeTitle ??= Properties.WindowsStrings.Allowed_ComboBoxItem_Label;
            // Example: ["plist","xml"] gives "<title> <files> (*.plist;*.xml)|*.plist;*.xml", the
            // description|pattern form of file dialog filters.
            return string.Format("{0} {1} ({2})|{2}", fileTypeTitle, Properties.WindowsStrings.Files_FileDialogs_Label, filterString);
        }

        /// <summary>
        /// Returns the first candidate that is not taken by an existing file. File.Exists is false
        /// for directories, so a folder with the same name does not block a candidate.
        /// </summary>
        public static Uri? GetAvailableLinearFileUri(string baseName, string fileExtension, Uri directoryUri)
        {
            var nextUri = new Uri(directoryUri, baseName + '.' + fileExtension);
            uint suffix = 0;
            while (System.IO.File.Exists(nextUri.LocalPath))
            {
                // Returns null instead of wrapping when every numbered name up to uint.MaxValue
                // exists.
                if (suffix == UInt32.MaxValue)
                {
                    return null;
                }
                suffix++;
                // Names go base.ext, base(1).ext, base(2).ext and so on.
                nextUri = new Uri(directoryUri, baseName + '(' + suffix.ToString() + ')' + '.' + fileExtension);
            }
            return nextUri;
        }

        public static string PFMKeyNameToTitle(string keyName)
        {
            // Key names that already contain spaces are taken as titles already.
            if (keyName.Any((character) => char.IsWhiteSpace(character)))
            {
                return keyName;
            }
            // A single-word key only gets its first letter capitalised: "payload" gives "Payload".
            // Keys shorter than one character throw here.
            if (!keyName.Substring(1).Any((character) => char.IsUpper(character)) && !keyName.Contains("_"))
            {
                return char.ToUpper(keyName[0]) + keyName.Substring(1);
            }
            // Underscores become spaces before the scan, so "allow_user" ends up as "Allow user";
            // only the first letter is raised.
            var updatedKeyName = keyName.Replace("_", " ");
            // Hold the previous character and the one before it, which the two word-split rules
            // below test.
            char? penultimateChar = null;
            char? antepenultimateChar = null;
            string resultName = "";
            foreach (char character in updatedKeyName)
            {
                if (penultimateChar.HasValue)
                {
                    // lower-to-upper starts a word: "displayName" gives "Display Name".
                    if (char.IsUpper(character) && char.IsLower(penultimateChar.Value))
                    {
                        resultName += $" {character}";
                        antepenultimateChar = penultimateChar;
                        penultimateChar = character;
                        continue;
                    }
                    // Splits an acronym from the next word: "VPNType" gives "VPN Type" by moving
                    // the last capital in front of the lowercase letter.
                    if (char.IsLower(character) && char.IsUpper(penultimateChar.Value) && antepenultimateChar.HasValue && char.IsUpper(antepenultimateChar.Value))
                    {
                        resultName = resultName.Remove(resultName.Length - 1) + $" {penultimateChar.Value}{character}";
                        antepenultimateChar = penultimateChar;
                        penultimateChar = character;
                        continue;
                    }
                    resultName += character;
                }
                else
                {
                    resultName += character;
                }
                antepenultimateChar = penultimateChar;
                penultimateChar = character;
            }
            // Only the first character of the result is upper-cased; case elsewhere stays as the
            // scan left it.
            return char.ToUpper(resultName[0]) + resultName.Substring(1);
        }

        /// <summary>
        /// "and" and "or" map to localized labels, and any other connector text is used unchanged.
        /// </summary>
        private static string GetLocalizedOxfordCommadConnector(string connector)
        {
            switch (connector)
            {
                case "and":
                    return brireBex.Properties.MainStrings.And_OxfordCommaTermSeries_label;
                case "or":
                    return brireBex.Properties.MainStrings.Or_OxfordCommaTermSeries_label;
                default:
                    return connector;
            }
        }

        public static string GetOxfordCommaString(List<string> items, string connector = "and")
        {
            string localizedConnector = GetLocalizedOxfordCommadConnector(connector);
            if (items.Count() > 0)
            {
                // For ["a","b","c"], index 0 gives "a", index 1 gives ", b" and index 2 gives ",
                // and c". Two items give "a and b", one item gives just "a", and an empty list
                // returns "".
                return string.Join("", items.Select((element, index) =>
                {
                    return index switch
                    {
                        0 => element,
                        var idx when idx > items.Count() - 2 => items.Count() > 2 ? ", " + localizedConnector + " " + element : " " + localizedConnector + " " + element,
                        _ => ", " + element,
                    };
                }));
            }
            return "";
        }

        /// <summary>
        /// The Inline is passed by ref, so a callback can style the run or swap in a different
        /// Inline before it is added to the span.
        /// </summary>
        public delegate void AddAttribute(ref Inline run);

        /// <summary>
        /// Builds the same sequence as GetOxfordCommaString, but as separate runs: item runs go
        /// through itemsAttributer and comma or connector runs through connectorAttributer. An
        /// empty list returns an empty Span.
        /// </summary>
        public static Span GetOxfordCommaSpan(List<string> items, AddAttribute itemsAttributer, AddAttribute connectorAttributer, string connector = "and")
        {
            string localizedConnector = Utilities.GetLocalizedOxfordCommadConnector(connector);
            var resultSpan = new Span();
            if (items.Count() > 0)
            {
                int index = 0;
                foreach (string element in items)
                {
                    if (index == 0)
                    {
                        Inline run = new Run(element);
                        itemsAttributer(ref run);
                        resultSpan.Inlines.Add(run);
                    }
                    else if (index <= items.Count() - 2)
                    {
                        // Middle items, every index up to Count − 2, are joined with a bare comma.
                        Inline connectorRun = new Run($", ");
                        connectorAttributer(ref connectorRun);
                        Inline run = new Run(element);
                        itemsAttributer(ref run);
                        resultSpan.Inlines.Add(connectorRun);
                        resultSpan.Inlines.Add(run);
                    }
                    else if (items.Count() > 2)
                    {
                        // The last of three or more items gets the serial comma before the
                        // connector.
                        Inline connectorRun = new Run($", {localizedConnector} ");
                        connectorAttributer(ref connectorRun);
                        Inline run = new Run(element);
                        itemsAttributer(ref run);
                        resultSpan.Inlines.Add(connectorRun);
                        resultSpan.Inlines.Add(run);
                    }
                    else
                    {
                        // Exactly two items: the last joins with " and " and no comma.
                        Inline connectorRun = new Run($" {localizedConnector} ");
                        connectorAttributer(ref connectorRun);
                        Inline run = new Run(element);
                        itemsAttributer(ref run);
                        resultSpan.Inlines.Add(connectorRun);
                        resultSpan.Inlines.Add(run);
                    }
                    index += 1;
                }
            }
            return resultSpan;
        }

        /// <summary>
        /// The attributed form of GetOxfordCommaSpan: the items keep their attributes, the commas
        /// and the connector have none.
        /// </summary>
        public static AttributedString OxfordCommaJoin(this List<AttributedString> items, string connector)
        {
            string localizedConnector = Utilities.GetLocalizedOxfordCommadConnector(connector);
            var result = new AttributedString("");
            for (int index = 0; index < items.Count; index++)
            {
                if (index > 0)
                {
                    // Index 0 gets no separator. For three items, index 1 gets ", " and index 2
                    // gets ", and "; for two items, index 1 gets " and ".
                    result.Append(index <= items.Count - 2 ? ", " : items.Count > 2 ? $", {localizedConnector} " : $" {localizedConnector} ");
                }
                result.Append(items[index]);
            }
            return result;
        }

        /// <summary>
        /// The values follow the sign convention of a comparison, so the result can be cast to an
        /// int for sorting.
        /// </summary>
        public enum ComparisonResult
        {
            OrderedAscending = -1,
            OrderedSame = 0,
            OrderedDescending = 1
        }

        public static ComparisonResult CompareVersionStrings(string firstString, string secondString)
        {
            // Non-numeric segments count as 0, so "1.x" equals "1.0".
            var firstVector = firstString.Split('.').Select((segment) => Int32.TryParse(segment, out var int32tuple) ? int32tuple : 0).ToList();
            var secondVector = secondString.Split('.').Select((segment) => Int32.TryParse(segment, out var int32tuple) ? int32tuple : 0).ToList();
            if (firstVector.Count() > secondVector.Count())
            {
                // Shorter version is padded with zeros so "1.2" and "1.2.0" compare as equal.
                secondVector.AddRange(Enumerable.Repeat(0, firstVector.Count() - secondVector.Count()).ToList());
            }
            if (firstVector.Count() < secondVector.Count())
            {
               firstVector.AddRange(Enumerable.Repeat(0, secondVector.Count() - firstVector.Count()).ToList());
            }
            // Segments are compared as numbers, so "1.10" against "1.9" is decided at the second
            // segment (10 > 9) and gives OrderedDescending.
            for (int i = 0; i < firstVector.Count(); i++)
            {
                if (firstVector[i] != secondVector[i])
                {
                    if (firstVector[i] < secondVector[i])
                    {
                        return ComparisonResult.OrderedAscending;
                    } else
                    {
                        return ComparisonResult.OrderedDescending;
                    }
                }
            }
            return ComparisonResult.OrderedSame;
        }

        /// <summary>
        /// A directory URI ends in a slash, so relative URIs resolve inside the directory.
        /// </summary>
        public static Uri FastenDirectoryUri(this Uri uri)
        {
            // The test is on AbsoluteUri, and a URI that already ends in a slash is returned as
            // the same instance.
            return uri.AbsoluteUri.EndsWith("/") ? uri : new Uri(uri.AbsoluteUri + "/");
        }

        public static Uri UriByAppendingQueryParameter(this Uri uri, string name, string value)
        {
            var uriBuilder = new UriBuilder(uri);
            var parameter = Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value);
            uriBuilder.Query = string.IsNullOrEmpty(uriBuilder.Query) ? parameter : uriBuilder.Query.Substring(1) + "&" + parameter;
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Only the platform separator is tested. ProfileDocumentBundled uses this so Uri.IsBaseOf
        /// treats the dialog folder as a folder; an empty string becomes a lone separator.
        /// </summary>
        public static string GetFolderPath(string path) {
            if (path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                return path;
            } else
            {
                return path + System.IO.Path.DirectorySeparatorChar.ToString();
            }
        }

        public static string PrependPayloadIdentifierPrefix(string uuidString)
        {
            var array = new List<string>() { uuidString };
            // The prefix comes from user settings. A null or empty prefix returns the UUID alone;
            // a prefix "p" gives "p.<uuid>".
            var prefix = brireBex.Properties.Settings.Default.preferencesDefaultsIdentifierPrefix;
            if (prefix != null && !string.IsNullOrEmpty(prefix))
            {
                array.Insert(0, prefix);
            }
            return string.Join(".", array);
        }

        public static void Recycle(string path)
        {
            // Blank paths are rejected before the shell is called.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Path cannot be null or empty.", nameof(path));
            }

            SHFILEOPSTRUCT fileOp = new SHFILEOPSTRUCT
            {
                wFunc = FO_DELETE,
                pFrom = path + '\0' + '\0',  // Ensure path is double-null-terminated string
                fFlags = (ushort)(FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT | FOF_NOERRORUI)  // Send to Recycle Bin if possible, no confirmation, silent
            };

            // Zero means success; the code is not decoded, and any other value is reported with
            // its number in the exception message.
            int result = SHFileOperation(ref fileOp);
            if (result != 0)
            {
                throw new InvalidOperationException($"SHFileOperation failed with code: {result}");
            }

            // A nonzero return and an aborted operation are separate failures; both are raised so
            // the caller stops before writing.
            if (fileOp.fAnyOperationsAborted)
            {
                throw new InvalidOperationException("The operation was aborted by the system or an unknown cause.");
            }
        }
    }
}
