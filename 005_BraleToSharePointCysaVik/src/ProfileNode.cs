/*
 * Holds one person in an organization tree. Each node has identifying strings, a name-value
 * collection of profile fields, a link to its parent node, its child nodes under Subordinates, and
 * a level number with an ID string. The constructor creates both collections, so a new node starts
 * with empty collections that are not null.
 */
using System.Collections.Specialized;

namespace BraleTo.SharePoint.CysaVik {
    public class ProfileNode
    {
        #region Private Vars

        private NameValueCollection _fieldValues;
        private string _accountName;
        private string _userName;
        private string _manager;
        private ProfileNodeCollection _subordinates;
        private ProfileNode _parent;
        private int _level;
        private string _uniqueLevelId;

        #endregion Private Vars

        /// <summary>
        /// If FieldValues is set to null, the next read replaces it with a new empty collection, so
        /// readers never get null.
        /// </summary>
        public NameValueCollection FieldValues {
            get {
                if (_fieldValues == null) {
                    _fieldValues = new NameValueCollection();
                }
                return _fieldValues;
            }
            set {
                _fieldValues = value;
            }
        }

        public string AccountName {
            get { return _accountName; }
            set {
                _accountName = value; }
        }

        public string UserName {
            get { return _userName; }
            set {
                _userName = value; }
        }

        public string Manager {
            get { return _manager; }
            set {
                _manager = value; }
        }

        /// <summary>
        /// There is no setter, so the collection created in the constructor stays for the node's
        /// lifetime, and children are added to it in place.
        /// </summary>
        public ProfileNodeCollection Subordinates {
            get { return _subordinates; }
        }

        public ProfileNode Parent {
            get { return _parent; }
            set {
                _parent = value; }
        }

        public int Level {
            get { return _level; }
            set {
                _level = value; }
        }

        public string UniqueLevelId {
            get { return _uniqueLevelId; }
            set {
                _uniqueLevelId = value; }
        }

        public ProfileNode() {
            _subordinates = new ProfileNodeCollection();
            _fieldValues = new NameValueCollection();
        }
    }
}
