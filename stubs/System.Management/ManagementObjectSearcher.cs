// Stand-in for Windows WMI (System.Management), used when not on Windows:
// runs a WQL query against the repository file named by DSA_WMI_REPOSITORY.
namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope _scope;

        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _scope = scope;
            _query = query;
        }

        /// <summary>
        /// Reads the repository and returns the instances the query selects.
        /// Throws ManagementException for an invalid namespace, class or query.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            WqlQuery query = WqlQuery.Parse(_query?.QueryString);
            return new ManagementObjectCollection(Repository.Load().Select(_scope.NamespaceName, query));
        }

        public void Dispose()
        {
        }
    }
}
