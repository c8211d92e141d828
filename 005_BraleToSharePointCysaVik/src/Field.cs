using System;

namespace BraleTo.SharePoint.CysaVik
{
    /// <summary>
    /// Class that represents the field in the AddContent page
    /// </summary>
    [Serializable]
    public class Field : IComparable<Field>
    {
        #region Private Members

        private string _name;
        private string _displayName;
        /// <summary>
        /// Visible defaults to true in the two-argument constructor.
        /// </summary>
        private bool _visible;
        // ---------  v3.5.0.2. SP does not return multivalued fields with CAML query view fields attributes. Hence storing this info here.
        private bool _isMultivalued;
        private string _dataType;
        #endregion

        #region Public Properties
        /// <summary>
        /// This is the public property which can set/get the visible value for a field.
        /// Visible=True exports this field information
        /// </summary>
        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
            }
        }

        /// <summary>
        /// This is the public property which can return the field name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// This is the public property which can return the field display name
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        /// <summary>
        /// This is the public property which returns whether the property is multivalued or not.
        /// This is set from the parameterized contructor.
        /// Note that this information is set separately because SharePoint does not return this in GET calls like (CAML Query)
        /// </summary>
        public bool IsMultivalued
        {
            get
            {
                return _isMultivalued;
            }
        }

        /// <summary>
        /// The field's type name as the data source gives it (profile property type or SPFieldType name).
        /// </summary>
        public string DataType
        {
            get
            {
                return _dataType;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// IsMultivalued stays false unless the four-argument constructor is used.
        /// </summary>
        public Field(string name, string displayName)
        {
            _name = name;
            _displayName = displayName;
            _visible = true;
        }
        public Field(string name, string displayName, bool visible)
        {
            _name = name;
            _displayName = displayName;
            _visible = visible;
        }
        public Field(string name, string displayName, bool visible, bool isMultivalued)
        {
            _name = name;
            _displayName = displayName;
            _visible = visible;
            _isMultivalued = isMultivalued;
        }
        public Field(string name, string displayName, bool visible, string dataType)
            : this(name, displayName, visible)
        {
            _dataType = dataType;
        }
        public Field(string name, string displayName, bool visible, bool isMultivalued, string dataType)
            : this(name, displayName, visible, isMultivalued)
        {
            _dataType = dataType;
        }
        #endregion

        #region Interface Methods

        /// <summary>
        /// CompareTo() method AddContentControl
        /// Arranges the field as per DisplayName value.
        /// </summary>
        /// <param name="other">Field class object</param>
        /// <returns>int</returns>
        public int CompareTo(Field other)
        {
            // Sorts by display name using culture-sensitive string comparison; throws if this
            // field's display name is null or other is null.
            return _displayName.CompareTo(other.DisplayName);
        }


        /// <summary>
        /// Fields are the same when their names are, ignoring case (Distinct removes duplicates).
        /// </summary>
        public override bool Equals(object obj)
        {
            Field other = obj as Field;
            return other != null && string.Equals(_name, other._name, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return _name == null ? 0 : _name.ToLowerInvariant().GetHashCode();
        }

        #endregion
    }
}
