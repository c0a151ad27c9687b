using System;
using System.IO;
using Xunit;

namespace brireBex.Tests
{
    // The unhandled-exception hook picks its special alert from these rules before falling back
    // to the crash window.
    public class AppCenterTests
    {
        // Stack traces can't be set on a thrown exception, so this one carries a given trace.
        private class TracedException : Exception
        {
            private readonly string trace;
            public TracedException(string trace, Exception inner = null) : base("traced", inner) { this.trace = trace; }
            public override string StackTrace => trace;
        }

        private static DevKit.AppCenter.AppCenter AppCenter => DevKit.AppCenter.AppCenter.Shared;

        [Fact]
        public void OutOfMemoryIsRecognisedByTypeOrRenderFlushOneLevelDeep()
        {
            Assert.True(AppCenter.IsOutOfMemoryException(new OutOfMemoryException()));
            Assert.True(AppCenter.IsOutOfMemoryException(new InvalidOperationException("x", new OutOfMemoryException())));
            Assert.True(AppCenter.IsOutOfMemoryException(new TracedException("at System.Windows.Media.Composition.DUCE.Channel.SyncFlush()")));
            Assert.True(AppCenter.IsOutOfMemoryException(new Exception("x", new TracedException("at System.Windows.Media.Composition.DUCE.Channel.SyncFlush()"))));
            Assert.False(AppCenter.IsOutOfMemoryException(new Exception("x", new Exception("y", new OutOfMemoryException()))));
            Assert.False(AppCenter.IsOutOfMemoryException(new InvalidOperationException()));
        }

        [Fact]
        public void AccessProblemIsUnauthorizedAccessItselfOrAsInnerException()
        {
            Assert.True(AppCenter.IsAccessProblemException(new UnauthorizedAccessException()));
            Assert.True(AppCenter.IsAccessProblemException(new IOException("x", new UnauthorizedAccessException())));
            Assert.False(AppCenter.IsAccessProblemException(new Exception("x", new Exception("y", new UnauthorizedAccessException()))));
            Assert.False(AppCenter.IsAccessProblemException(new IOException("Access to the path is denied.")));
        }

        // The rule looks for the system's English message in the message text, of the
        // exception or of its inner exception.
        [Fact]
        public void DiskSpaceIsRecognisedFromTheMessageText()
        {
            Assert.True(AppCenter.IsDiskSpaceException(new IOException("There is not enough space on the disk. : 'C:\\x.mobileconfig'")));
            Assert.True(AppCenter.IsDiskSpaceException(new Exception("x", new IOException("There is not enough space on the disk."))));
            Assert.False(AppCenter.IsDiskSpaceException(new TracedException("There is not enough space on the disk.")));
        }
    }
}
