using Brareza.NS.DataAccessLayer;

namespace Brareza.SoftwareManagement.Resources
{
    public abstract class FileResourceDAL : DataAccessLayer<FileResourceDAL>
    {
        /// <summary>
        /// The guids of all file resources.
        /// </summary>
        public abstract SoftwareManagementCollection spGetGuids();

        protected FileResourceDAL()
        {
        }
    }
}
