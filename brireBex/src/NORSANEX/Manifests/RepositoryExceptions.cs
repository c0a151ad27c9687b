/*
 * Defines the errors a manifest update can end with. For every RepositoryInvalidatingException
 * except the missing-General case, the update check deletes the stored standardized set. The
 * timeout and request-failure types derive from Exception directly, so they are only recorded in
 * the repository status.
 */
using System;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// An error that leaves the repository without usable manifests, so the bundled ones are used.
    /// </summary>
    public class RepositoryInvalidatingException : Exception
    {
        public RepositoryInvalidatingException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown when no source file yields a manifest with a domain, before anything is written to
    /// the stored folder.
    /// </summary>
    public class RepositoryNoStandardizedManifestsException : RepositoryInvalidatingException
    {
        public RepositoryNoStandardizedManifestsException() : base("The repository holds no preference manifest.") { }
    }

    /// <summary>
    /// Thrown only after the new set has been moved into place, and the check handler leaves that
    /// set on disk.
    /// </summary>
    public class RepositoryNoGeneralConfigurationManifestException : RepositoryInvalidatingException
    {
        public RepositoryNoGeneralConfigurationManifestException() : base("The repository holds no general configuration manifest.") { }
    }

    public class RepositoryOriginalFolderDoesNotExistException : RepositoryInvalidatingException
    {
        public RepositoryOriginalFolderDoesNotExistException() : base("The manifests folder does not exist.") { }
    }

    public class RepositoryOriginalFolderEmptyException : RepositoryInvalidatingException
    {
        public RepositoryOriginalFolderEmptyException() : base("The manifests folder is empty.") { }
    }

    public class RepositoryAddressUriNullException : RepositoryInvalidatingException
    {
        public RepositoryAddressUriNullException() : base("The repository has no address.") { }
    }

    public class RepositoryAddressIsInvalidException : RepositoryInvalidatingException
    {
        public RepositoryAddressIsInvalidException() : base("The repository address is invalid.") { }
    }

    public class RepositoryBranchNameIsInvalidException : RepositoryInvalidatingException
    {
        public RepositoryBranchNameIsInvalidException() : base("The branch name is invalid.") { }
    }

    public class RepositoryNoGitHubIndexUriException : RepositoryInvalidatingException
    {
        public RepositoryNoGitHubIndexUriException() : base("A download link could not be generated.") { }
    }

    public class RepositoryGitHubCouldNotFindException : RepositoryInvalidatingException
    {
        public RepositoryGitHubCouldNotFindException() : base("The repository or branch could not be found.") { }
    }

    /// <summary>
    /// Not an invalidating error, so a check that times out keeps whatever set was stored before.
    /// </summary>
    public class RepositoryGitHubTimedOut : Exception
    {
        public RepositoryGitHubTimedOut() : base("The download timed out.") { }
    }

    /// <summary>
    /// Carries a caller-supplied message and, like the timeout, leaves the stored set in place when
    /// it ends a check.
    /// </summary>
    public class RepositoryGitHubRequestFailedException : Exception
    {
        public RepositoryGitHubRequestFailedException(string message) : base(message) { }
    }
}
