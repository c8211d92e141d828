/*
 * Bundles values handed to expression objects, such as the one EqualToExpression takes in its
 * constructor: a data type, a name/value collection of field values, a user data source and a user
 * information list URL. Each is a plain read/write property with no checks or defaults.
 */
using System.Collections.Specialized;

namespace BraleTo.SharePoint.CysaVik.Expressions
{
    public class Context
    {
        private DataType _dataType;

        public DataType DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        private NameValueCollection _fieldValues;

        public NameValueCollection FieldValues
        {
            get { return _fieldValues; }
            set { _fieldValues = value; }
        }

        private UserDataSource _dataSource;
        public UserDataSource DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; }
        }

        private string _userInfoListUrl;
        public string UserInfoListUrl
        {
            get { return _userInfoListUrl; }
            set { _userInfoListUrl = value; }
        }
    }
}
