/*
 * Holds an error flag and its message as a mutable pair. The parameterless constructor starts with
 * no error and a null message, and the other constructor sets both values at once.
 */
namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// 1.Determine the error and too many data needed to loading
    /// 2.Some errors
    /// </summary>
    class HierarchyError
    {
        private bool _isError;
        private string _errorMessage;

        #region Public Property
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
            }
        }

        public bool IsError
        {
            get
            {
                return _isError;
            }
            set
            {
                _isError = value;
            }
        }
        #endregion

        #region Constructor

        internal HierarchyError()
        {
            _isError = false;
            _errorMessage = null;
        }

        /// <summary>
        /// Nothing ties the two arguments together: a false flag with a message, or a true flag
        /// with null, is accepted as given.
        /// </summary>
        internal HierarchyError(bool isError, string errorMessage)
        {
            _isError = isError;
            _errorMessage = errorMessage;
        }

        #endregion
    }
}
