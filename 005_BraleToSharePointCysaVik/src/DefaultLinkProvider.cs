namespace BraleTo.SharePoint.CysaVik
{
    public class DefaultLinkProvider : IApplicationLinkProvider
    {
        private string _baseLink;
        private string[] _parameters;

        public string BaseLink
        {
            get { return _baseLink; }
            set { _baseLink = value; }
        }

        public string[] Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        /// <summary>
        /// Get the requirement link using the specified base link and parameters.
        /// </summary>
        /// <returns></returns>
        public string GetLink()
        {
            // BaseLink is a composite format string and Parameters fill its {0}, {1}… placeholders
            // in order. For example, "list.aspx?id={0}" with ["7"] gives "list.aspx?id=7".
            return string.Format(_baseLink, _parameters);
        }
    }
}
