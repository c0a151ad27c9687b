/*
 * Lets the user fill a dictionary or array preference key from a property-list file, clear it, or
 * save its value out as one. Loading runs through two static ShowPlistLoadDialog overloads: the
 * plain one picks and parses a file, and the prototype overload checks that the root is the right
 * container and matches the manifest. Every load failure is raised as a
 * CustomPlistInstrumentException subclass carrying a localized message, which the Choose handler
 * catches and shows in an error box. Export hands serialization to PreferenceKey.ExportAsPlist and
 * only writes the resulting bytes.
 */
using Claunia.PropertyList;
using brireBex.Model;
using brireBex.Prototype;
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using NORSANEX.ModernFileDialogs;
using brireBex.Properties;
using DevKit.Alert;

namespace brireBex.Instruments
{
    /// <summary>
    /// Interaction logic for CustomPlistInstrument.xaml
    /// </summary>
    public partial class CustomPlistInstrument : ButtonsInstrument
    {
        /// <summary>
        /// Base of the load errors, so that one catch clause covers them all; each subclass fixes
        /// its message from the string resources.
        /// </summary>
        public class CustomPlistInstrumentException : System.Exception
        {
            public CustomPlistInstrumentException() { }
            public CustomPlistInstrumentException(string message) : base(message) { }
        }
        public class PlistImportFailedSystem : CustomPlistInstrumentException
        {
            static private readonly string DefaultMessage = MainStrings.PlistImportFailedSystem_Error_Info;

            public PlistImportFailedSystem() : base(DefaultMessage) { }
        }
        public class PlistImportFailedParsing : CustomPlistInstrumentException
        {
            static private readonly string DefaultMessage = MainStrings.PlistImportFailedParsing_Error_Info;

            public PlistImportFailedParsing() : base(DefaultMessage) { }
        }
        public class PlistImportFailedNotAContainerPropertyException : CustomPlistInstrumentException
        {
            static private readonly string DefaultMessage = MainStrings.PlistImportFailedNotAContainerProperty_Error_Info;

            public PlistImportFailedNotAContainerPropertyException() : base(DefaultMessage) { }
        }
        public class PlistImportFailedNoMatchWithManifestException : CustomPlistInstrumentException
        {
            static private readonly string DefaultMessage = MainStrings.PlistImportFailedNoMatchWithManifest_Error_Info;

            public PlistImportFailedNoMatchWithManifestException() : base(DefaultMessage) { }
        }
        public class PlistImportFailedRootNotArrayException : CustomPlistInstrumentException
        {
            static private readonly string DefaultMessage = MainStrings.PlistImportFailedRootNotArray_Error_Info;

            public PlistImportFailedRootNotArrayException() : base(DefaultMessage) { }
        }
        public class PlistImportFailedRootNotDicitonaryException : CustomPlistInstrumentException
        {
            static private readonly string DefaultMessage = MainStrings.PlistImportFailedRootNotDicitonary_Error_Info;

            public PlistImportFailedRootNotDicitonaryException() : base(DefaultMessage) { }
        }

        public CustomPlistInstrument()
        {
            InitializeComponent();
        }

        private void ChooseButtonclicked(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is PreferenceKey key))
                return;

            try
            {
                // A null result means the user cancelled, so the key is left untouched; a non-null
                // result has already passed the container and manifest checks for this prototype.
                if (!(ShowPlistLoadDialog(key.Prototype) is object loadedValue))
                    return;

                if (key.Prototype.Kind == PFMKeyPrototype.Kinds.dictionary)
                {
                    key.Value = loadedValue;
                }
                else if (key.Prototype.Kind == PFMKeyPrototype.Kinds.array)
                {
                    // For an array whose prototype declares subkeys, the loaded items go through
                    // InstantiateArraySubkeys; for example, a root array of two dictionaries
                    // arrives as a two-element List<object> that is handed over together with the
                    // key. Without subkeys, or if the value is some other type, the loaded value
                    // is stored as it is.
                    if (key.Prototype.Subkeys?.Count > 0 && loadedValue is List<object> objectList)
                    {
                        key.Value = PreferenceKey.InstantiateArraySubkeys(objectList, key);
                    }
                    else
                        key.Value = loadedValue;
                }
            }
            catch (CustomPlistInstrumentException ex)
            {
                // Only the load exceptions are caught here; any other exception thrown while
                // assigning the value propagates out of the handler.
                Box.Error(ex.Message, WindowsStrings.SaveFailedBadName_Error_Title);
            }
        }

        private void RemoveButtonClicked(object sender, RoutedEventArgs e)
        {
            // Clearing sets the value to null rather than to an empty container.
            if (this.DataContext is PreferenceKey key)
                key.Value = null;
        }

        private void ExportButtonClicked(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is PreferenceKey key))
                return;

            // The suggested name is the prototype's title, or a localized untitled name when the
            // title is null or empty; AddExtension appends the plist extension when the user types
            // none.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                /* Placeholder information to help users know where to save, what to name, and how to name
                 * the file they may save.
                 */
                DefaultExt = NORSANEX.Manifests.GlobalConstants.PlistFileExtension,
                FileName = string.IsNullOrEmpty(key.Prototype.Title) ? WindowsStrings.Untitled_FileSaving_Title : key.Prototype.Title,
                ValidateNames = true,
                AddExtension = true,
                Filter = Utilities.ComposeFilterString(new List<string> { "plist" }, "Plist")
            };

            saveFileDialog.OverwritePromptMessage = WindowsStrings.FileOverwrite_Message_Info;
            // This is when the user actually picks the location.
            if (!saveFileDialog.ShowDialog().GetValueOrDefault())
                return; // User cancelled.

            // The chosen path must parse as an absolute URI; for example C:\Out\Key.plist becomes
            // a file URI whose LocalPath gives the same path back for writing.
            if (!System.Uri.TryCreate(saveFileDialog.FileName, System.UriKind.Absolute, out var destination))
            {
                Box.Error(WindowsStrings.SaveFailedBadName_Error_Info, WindowsStrings.SaveFailedBadName_Error_Title);
                return;
            }

            byte[] blob = null;
            // ExportAsPlist fills blob through the ref parameter and reports the outcome; blob is
            // only read in the Success branch.
            switch (key.ExportAsPlist(ref blob))
            {
                case PreferenceKey.ExportAsPlistResult.Success:
                    try
                    {
                        // Any failure writing the file, such as a folder the user may not write
                        // to, is reported with a generic error instead of escaping the handler.
                        System.IO.File.WriteAllBytes(destination.LocalPath, blob);
                    }
                    catch
                    {
                        Box.Error(WindowsStrings.SaveFailedUnknown_Error_Info, WindowsStrings.SaveFailedUnknown_Error_Title);
                    }
                    break;
                case PreferenceKey.ExportAsPlistResult.FailureKeyIsUnsupportedKind:
                    return; // Not possible inside the Editor.
                case PreferenceKey.ExportAsPlistResult.FailureKeyIsUnserializeable:
                    Box.Error("Could not save the dictionary as Plist.",
                              WindowsStrings.SaveFailedUnknown_Error_Title);
                    break;
                case PreferenceKey.ExportAsPlistResult.FailureKeyHasNoValueSet:
                    return; // Not possible inside the Editor; this is the "Clear" button.
                default:
                    Box.Error(WindowsStrings.SaveFailedUnknown_Error_Info, WindowsStrings.SaveFailedUnknown_Error_Title);
                    break;
            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or yields no file name, and otherwise the
        /// parsed root converted with ToObject. Read failures throw PlistImportFailedSystem and
        /// parse failures throw PlistImportFailedParsing, so callers must be ready to catch
        /// CustomPlistInstrumentException.
        /// </summary>
        public static Object? ShowPlistLoadDialog()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = Utilities.ComposeFilterString(new List<string> { "plist" }, "Plist")
            };
            bool gotUsableResponse = openFileDialog.ShowDialog().GetValueOrDefault();

            if (!gotUsableResponse || openFileDialog.FileName is null || openFileDialog.FileName == string.Empty)
                return null; // User said No.

            byte[] blob;
            try
            {
                blob = System.IO.File.ReadAllBytes(openFileDialog.FileName);
            }
            catch
            {
                throw new PlistImportFailedSystem();
            }
            if (blob is null)
                throw new PlistImportFailedSystem();

            Object? parsedObject;
            try
            {
                parsedObject = PropertyListParser.Parse(blob).ToObject();
            }
            catch
            {
                throw new PlistImportFailedParsing();
            }
            return parsedObject;
        }

        /// <summary>
        /// Checks run in order: cancellation returns null, then the root must be a
        /// List&lt;object&gt; for an array key or a Dictionary&lt;string, object&gt; for a
        /// dictionary key, then ValueMatchesPrototype must accept it. Any other prototype kind
        /// throws PlistImportFailedNotAContainerPropertyException, but only after the user has
        /// already picked and parsed a file.
        /// </summary>
        public static Object? ShowPlistLoadDialog(PFMKeyPrototype prototype)
        {
            if (!(ShowPlistLoadDialog() is object loadedValue))
                return null;

            if (prototype.Kind == PFMKeyPrototype.Kinds.array)
            {
                if (!(loadedValue is List<object> valueArray))
                    throw new PlistImportFailedRootNotArrayException();

                if (!PFMKeyPrototype.ValueMatchesPrototype(loadedValue, prototype))
                    throw new PlistImportFailedNoMatchWithManifestException();

                return valueArray;
            }
            else if (prototype.Kind == PFMKeyPrototype.Kinds.dictionary)
            {
                if (!(loadedValue is Dictionary<string, object> valueDictionary))
                    throw new PlistImportFailedRootNotDicitonaryException();

                if (!PFMKeyPrototype.ValueMatchesPrototype(loadedValue, prototype))
                    throw new PlistImportFailedNoMatchWithManifestException();

                return valueDictionary;
            }

            throw new PlistImportFailedNotAContainerPropertyException();
        }
    }
}
