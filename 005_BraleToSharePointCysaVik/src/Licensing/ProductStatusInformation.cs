/*
 * Holds the result of a licence check (an error flag, the verified time, the licence's last
 * verified time and a message) and turns it to and from one text of four $-separated parts.
 * ToString writes the same form the string constructor reads, and both use the invariant culture,
 * so the text parses the same whatever the server's culture.
 */
using System;
using System.Text;
using System.Globalization;

namespace BraleTo.SharePoint.CysaVik.Licensing
{
    [Serializable]
    public class ProductStatusInformation
    {
        private const string DELIMITER = "$";
        /// <summary>
        /// The number of parts a string must split into. Any other count, for example a message
        /// that itself contains $, leaves every field at its default and raises no error.
        /// </summary>
        private const int FIELDCOUNT = 4;

        private string _strErrorMessage;
        private bool _boolError;
        private DateTime _dateTime;
        private DateTime _licenseLastVerifiedTime;

        public ProductStatusInformation()
        {
        }

        /// <summary>
        /// Null or empty text also leaves the defaults: false, DateTime.MinValue twice and a null
        /// message. A part that does not parse throws ArgumentException.
        /// </summary>
        public ProductStatusInformation(string FieldValues)
        {
            if (!string.IsNullOrEmpty(FieldValues))
            {
                string[] Values = FieldValues.Split(DELIMITER.ToCharArray());

                if (Values.Length == FIELDCOUNT)
                {
                    if (!Boolean.TryParse(Values[0], out _boolError))
                    {
                        throw new ArgumentException();
                    }

                    if (!DateTime.TryParse(Values[1], CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out _dateTime))
                    {
                        throw new ArgumentException();
                    }

                    if (!DateTime.TryParse(Values[2], CultureInfo.InvariantCulture, 
                        DateTimeStyles.None, out _licenseLastVerifiedTime))
                    {
                        throw new ArgumentException();
                    }

                    // With exactly four parts, only the fourth is appended, onto a null field. So
                    // a null message written by ToString comes back as an empty string.
                    for (int i = 3; i < Values.Length; i++)
                    {
                        _strErrorMessage += Values[i];
                    }
                }
            }
        }

        public string ErrorMessage
        {
            set { _strErrorMessage = value; }
            get { return _strErrorMessage; }
        }

        public DateTime VerifiedTime
        {
            set { _dateTime = value; }
            get { return _dateTime; }
        }

        public bool IsError
        {
            set { _boolError = value; }
            get { return _boolError; }
        }

        public DateTime LicenseLastVerifiedTime
        {
            set { _licenseLastVerifiedTime = value; }
            get { return _licenseLastVerifiedTime; }
        }

        public override string ToString()
        {
            StringBuilder fieldValues = new StringBuilder();

            fieldValues.Append(_boolError.ToString(CultureInfo.InvariantCulture));
            fieldValues.Append(DELIMITER);
            // The invariant general format keeps whole seconds only, so a round trip drops
            // fractions of a second.
            fieldValues.Append(_dateTime.ToString(CultureInfo.InvariantCulture));
            fieldValues.Append(DELIMITER);
            fieldValues.Append(_licenseLastVerifiedTime.ToString(CultureInfo.InvariantCulture));
            fieldValues.Append(DELIMITER);
            fieldValues.Append(_strErrorMessage);

            return fieldValues.ToString();
        }
    }
}
