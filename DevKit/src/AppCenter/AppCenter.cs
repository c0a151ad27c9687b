/*
 * Wraps the App Center SDK: it keeps the user's analytics consent, starts the Analytics and
 * Crashes services and turns unhandled exceptions into alerts. Shared is a lazily created single
 * instance, and its TrackingMode mirrors the persisted DevKitAllowTracking setting and switches
 * the SDK's network requests on or off. Setup is meant to run at startup: it migrates settings,
 * hooks AppDomain unhandled exceptions, fixes a user id, hands that id to the crash report window
 * and starts the SDK. Unhandled exceptions are marshalled to the UI thread and passed to OnCrash,
 * then sorted into memory, access, disk-space or runtime-install cases with their own alert, or
 * shown in a crash info window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using DevKit.Alert;

namespace DevKit.AppCenter
{
    public class AppCenter
    {
        public enum TrackingOptions
        {
            Disallowed,
            Allowed
        }
        
        private static readonly Lazy<AppCenter> Instance = new Lazy<AppCenter>(() => new AppCenter());
        public static AppCenter Shared => Instance.Value;

        private TrackingOptions TrackingModeValue = TrackingOptions.Disallowed;
        public TrackingOptions TrackingMode
        {
            get => TrackingModeValue;
            // The setter is internal, so outside code changes consent through SetTrackingEnabled,
            // which also persists it. SDK errors are swallowed, so the local value changes even if
            // the SDK call fails.
            internal set
            {
                TrackingModeValue = value;
                try { Microsoft.AppCenter.AppCenter.IsNetworkRequestsAllowed = value == TrackingOptions.Allowed; } catch {}
            }
        }
        
        public void SetTrackingEnabled(bool enabled)
        {
            TrackingMode = enabled ? TrackingOptions.Allowed : TrackingOptions.Disallowed;
            Properties.Settings.Default.DevKitAllowTracking = enabled;
            // The setting is saved right away. If the save fails, the new value stays in memory
            // for this session only.
            try { Properties.Settings.Default.Save(); } catch {}
        }
        
        public delegate void CrashHandler(Exception e);
        public event CrashHandler OnCrash;

        private AppCenter()
        {
            try
            {
                // Sets the field directly, so creating Shared does not touch the SDK. Setup
                // applies the mode to the SDK later.
                TrackingModeValue = Properties.Settings.Default.DevKitAllowTracking ? TrackingOptions.Allowed : TrackingOptions.Disallowed;
            }
            catch
            {
                // If reading settings fails, consent falls back to Disallowed through the setter,
                // which also blocks SDK network requests.
                TrackingMode = TrackingOptions.Disallowed;
            }
        }
        
        public void Setup(string secret)
        {
            Setup(null, secret);
        }
        
        public void Setup(string uuid, string secret)
        {
            Settings.MigrateIfNeeded();
            // Each Setup call adds one more handler. Thrown objects that are not Exceptions become
            // null, and UnhandledException ignores them.
            AppDomain.CurrentDomain.UnhandledException += (o, e) => UnhandledException(e.ExceptionObject as Exception, "Unhandled Exception");

            // Resolves the id in order: the uuid argument, then the saved DevKitUUID if it is
            // non-empty, then a fresh GUID that is saved so later runs reuse it.
            var userId = new Func<string>(() =>
            {
                if (uuid != null)
                    return uuid;
                var savedUUId = Properties.Settings.Default.DevKitUUID;
                if (savedUUId != null && savedUUId.Length > 0)
                    return savedUUId;
                Properties.Settings.Default.DevKitUUID = Guid.NewGuid().ToString();
                try { Properties.Settings.Default.Save(); } catch {}
                return Properties.Settings.Default.DevKitUUID;
            })();
            
            // Reading Shared creates the crash report window, whose constructor registers the
            // Crashes callbacks. This happens before Start below.
            CrashReportWindowController.Shared.UUID = userId;
            // Re-applies the saved consent through the setter, so the SDK's network flag matches
            // it before Start.
            TrackingMode = Properties.Settings.Default.DevKitAllowTracking ? TrackingOptions.Allowed : TrackingOptions.Disallowed;
            
            try
            {
                Crashes.SetEnabledAsync(true);
                Microsoft.AppCenter.AppCenter.SetUserId(userId);    
            }
            catch
            {
                // ignored
            }
            
            try
            {
                // Starts both services. Any exception is swallowed, and the app keeps running
                // without them.
                Microsoft.AppCenter.AppCenter.Start(secret, typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Crashes));
                Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync(true);
            }
            catch
            {
                // ignored
            }
        }
        
        private string GetExceptionDetails(Exception e)
        {
            // For an IOException "Busy" wrapping a FileNotFoundException "Missing", this returns
            // "\n\nDetails:\n- System.IO.IOException:\nBusy\n\n- Inner Exception -
            // System.IO.FileNotFoundException:\nMissing". Only one inner level is reported.
            string info = "\n\nDetails:\n- " + e.GetType() + ":\n" + e.Message;
            var inner = e.InnerException;
            if (inner != null)
                info += "\n\n- Inner Exception - " + inner.GetType() + ":\n" + inner.Message;
            return info;
        }
        
        /// <summary>
        /// Counts as out of memory when the exception or its direct inner exception is an
        /// OutOfMemoryException, or when its stack trace text names OutOfMemoryException or the WPF
        /// composition SyncFlush frame. A null stack trace counts as no match through the == true
        /// comparison.
        /// </summary>
        public bool IsOutOfMemoryException(Exception e)
        {
            if (e is OutOfMemoryException)
                return true;
            if (e.StackTrace?.Contains("System.OutOfMemoryException") == true)
                return true;
            if (e.StackTrace?.Contains("System.Windows.Media.Composition.DUCE.Channel.SyncFlush") == true)
                return true;
            
            if (e.InnerException is OutOfMemoryException)
                return true;
            if (e.InnerException != null)
            {
                if (e.InnerException.StackTrace?.Contains("System.OutOfMemoryException") == true)
                    return true;
            }
            if (e.InnerException != null)
            {
                if (e.InnerException.StackTrace?.Contains("System.Windows.Media.Composition.DUCE.Channel.SyncFlush") == true)
                    return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Checks the exception and its direct inner exception only; deeper nesting is not
        /// searched.
        /// </summary>
        public bool IsAccessProblemException(Exception e)
        {
            if (e is UnauthorizedAccessException)
                return true;
            if (e.InnerException is UnauthorizedAccessException)
                return true;
            return false;
        }
        
        /// <summary>
        /// Matches the exception message text. The match depends on the English
        /// wording, so a localized runtime may not match.
        /// </summary>
        public bool IsDiskSpaceException(Exception e)
        {
            if (e.Message?.Contains("There is not enough space on the disk.") == true)
                return true;
            if (e.InnerException?.Message?.Contains("There is not enough space on the disk.") == true)
                return true;
            return false;
        }
        
        /// <summary>
        /// Matches a FileNotFoundException, at top level or as the direct inner exception, whose
        /// stack trace passes through CulturePreservingExecutionContext.CallbackWrapper.
        /// </summary>
        public bool IsCorruptedDotNetException(Exception e)
        {
            if (e is System.IO.FileNotFoundException)
            {
               if(e.StackTrace?.Contains("CulturePreservingExecutionContext.CallbackWrapper") == true)
                   return true;
            }
            if (e.InnerException is System.IO.FileNotFoundException f)
            {
                if (f.StackTrace?.Contains("CulturePreservingExecutionContext.CallbackWrapper") == true)
                    return true; 
            }
            return false;
        }
        
        private void UnhandledException(Exception e, string source)
        {
            if (e == null)
                return;
            
            // Invoke is synchronous, so the throwing thread waits until the alert or crash window
            // is dismissed. Any exception inside is swallowed by the catch below.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    OnCrash?.Invoke(e);
                    
                    // The checks below run in order and the first match wins. For example, an
                    // UnauthorizedAccessException wrapping an OutOfMemoryException gets the memory
                    // alert, not the access alert.
                    var detail = GetExceptionDetails(e);
                    
                    // Special case for out of memory
                    if (IsOutOfMemoryException(e))
                        Alert.Box.Error("There is insufficient memory (RAM) to continue executing cydaTra.\n\nPlease restart your computer. If the issue persists, ensure that other applications are not using too much memory. You can also try quitting other applications or breaking down your current task into smaller batches.\n\nIf the issue persists and the problem seems to originate from cydaTra itself, please contact us at cydatra.com/contact or email us at support@cydatra.com." + detail, "Out Of Memory", new List<string> { "Close" });
                    
                    // Access Problem Exception
                    else if (IsAccessProblemException(e))
                        Alert.Box.Error("An error occurred because cydaTra does not have the required permissions to access a file. Ensure that you whitelist cydaTra in your security solution or antivirus, and that the file listed in the error message is not read-only or protected." + detail, "Unauthorized Access", new List<string> { "Close" });
                    
                    // Disk Space Full
                    else if (IsDiskSpaceException(e))
                    {
                        Alert.Box.Error("An error occurred because there is not enough space on your computer hard drive.\n\n" + detail, "Not Enough Space On Disk", new List<string> { "Close" });
                        // The disk-space and runtime-install cases end the process with exit code
                        // 0 once the alert is dismissed. The memory and access cases only show
                        // their alert.
                        Environment.Exit(0);
                    }
                    
                    // Corrupted .NET Framework
                    else if (IsCorruptedDotNetException(e))
                    {
                        Alert.Box.Error("An error occurred because the .NET Framework is either not properly installed on your computer or is corrupted. Please reinstall .NET Framework from the following link and try again: https://dotnet.microsoft.com/en-us/download/dotnet-framework", ".NET Installation Error", new List<string> { "Close" });
                        Environment.Exit(0);
                    }
                    
                    // All other exceptions
                    else
                    {
                        // Every other exception opens the crash info window with the message plus
                        // details, and the full ToString output, which includes inner exceptions
                        // and stack traces.
                        var window = new CrashInfoWindowController
                        {
                            Title = source,
                            Message = (e.Message ?? "<null>") + detail,
                            StackTrace = e.ToString()
                        };
                        window.ShowDialog();
                    }
                }
                catch
                {
                    // Nothing else we can do
                }
            });
        }
    }
}
