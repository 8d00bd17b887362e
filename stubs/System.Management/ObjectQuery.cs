// Stand-in for Windows WMI (System.Management), used when not on Windows:
// WQL query texts. Parsing and evaluation happen in WqlQuery when the searcher runs.
namespace System.Management
{
    public class ObjectQuery
    {
        public string QueryString { get; }

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class SelectQuery : ObjectQuery
    {
        /// <summary>
        /// A whole WQL SELECT query, or a class name meaning every instance of that class.
        /// </summary>
        public SelectQuery(string queryOrClassName)
            : base(IsSelect(queryOrClassName) ? queryOrClassName : "select * from " + queryOrClassName)
        {
        }

        private static bool IsSelect(string text)
        {
            string trimmed = (text ?? string.Empty).TrimStart();
            return trimmed.StartsWith("select", StringComparison.OrdinalIgnoreCase)
                && (trimmed.Length == 6 || char.IsWhiteSpace(trimmed[6]));
        }
    }
}
