using System;

namespace Alvovio.Installation.Xml
{
    /// <summary>
    /// One location a package can be fetched from; the path may hold $(name) references to the
    /// listing's variables.
    /// </summary>
    [Serializable]
    public class Repository : PLEntity<Repository>, IEquatable<Repository>
    {
        private readonly Package _package;

        public Repository(Package package, ProductListing pl) : base(pl)
        {
            _package = package;
        }

        public bool AuthenticateRepository { get; set; }

        public string RepositoryPath { get; set; }

        /// <summary>
        /// Expands the listing's variables in the path; true when that changed it.
        /// </summary>
        public bool Reevaluate()
        {
            if (RepositoryPath == null || !VariableEvaluator.HasVariableReference(RepositoryPath))
                return false;
            string path = PL.VariableEvaluator.ExpandVariables(RepositoryPath);
            bool changed = path != RepositoryPath;
            RepositoryPath = path;
            return changed;
        }

        public override Repository Clone(ProductListing pl)
        {
            return new Repository(_package, pl) { AuthenticateRepository = AuthenticateRepository, RepositoryPath = RepositoryPath };
        }

        public bool Equals(Repository other)
        {
            return other != null && AuthenticateRepository == other.AuthenticateRepository && RepositoryPath == other.RepositoryPath;
        }
    }
}
