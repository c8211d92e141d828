/*
 * Packs the parameters of a callback operation into a pipe-separated string and parses them back.
 * ToString writes five fields in this order: operation number, parent unique id, account name,
 * level and last-node flag. The string constructor reads the same order, so the two must change
 * together. The typed constructors set subsets of these fields and leave the rest at their
 * defaults: null strings, 0 and false.
 */
using System;
using BraleTo.SharePoint.CysaVik.Common;

namespace BraleTo.SharePoint.CysaVik
{
    public class OperationParser
    {
        private CallbackOperation _operation;
        private string _parentLevelUniqueId;
        private string _accountName;
        private int _parentLevel;
        private bool _isLastNode;

        public CallbackOperation Operation
        {
            get
            {
                return _operation;
            }
            set
            {
                _operation = value;
            }
        }

        public string ParentLevelUniqueId
        {
            get
            {
                return _parentLevelUniqueId;
            }
            set
            {
                _parentLevelUniqueId = value;
            }
        }

        public string AccountName
        {
            get
            {
                return _accountName;
            }
            set
            {
                _accountName = value; 
            }
        }

        public int Level
        {
            get
            {
                return _parentLevel;
            }
            set
            {
                _parentLevel = value;
            }
        }

        public bool IsLastNode
        {
            get
            {
                return _isLastNode;
            }
            set
            {
                _isLastNode = value;
            }
        }

        /// <summary>
        /// Anything Boolean.TryParse rejects, including null and "yes", yields false, so a garbled
        /// flag reads as not the last node. TryParse ignores case, so the "True" written by
        /// ToString parses back.
        /// </summary>
        public static bool ConvertStringToBool(string boolString)
        {
            bool result;

            if (!Boolean.TryParse(boolString, out result))
            {
                return false;
            }
            else
            {
                return result;
            }
        }

        public OperationParser(string callbackEventArgument)
        {
            string[] splittedData = callbackEventArgument.Split(new char[] { '|' });

            if(splittedData.Length == 5)
            {
                int opNo = Utilities.ConvertStringToInt(splittedData[0]);
                // The number is cast without a range check, so an out-of-range number yields an
                // enum value that matches no named member.
                _operation = (CallbackOperation)opNo;
                _parentLevelUniqueId = splittedData[1];
                _accountName = splittedData[2];
                _parentLevel = Utilities.ConvertStringToInt(splittedData[3]);
                _isLastNode = ConvertStringToBool(splittedData[4]);
            }
        }

        public OperationParser(CallbackOperation operation, string parentLevelUniqueId)
        {
            _operation = operation;
            _parentLevelUniqueId = parentLevelUniqueId;
        }

        public OperationParser(CallbackOperation operation, string parentLevelUniqueId, string accountName)
        {
            _operation = operation;
            _parentLevelUniqueId = parentLevelUniqueId;
           
            _accountName = accountName;
        }

        public OperationParser(CallbackOperation operation, string parentLevelUniqueId, string accountName, int parentLevel)
        {
            _operation = operation;
            _parentLevel = parentLevel;
            _accountName = accountName;
            _parentLevelUniqueId = parentLevelUniqueId;
        }
        
        public OperationParser(CallbackOperation operation, string parentLevelUniqueId, string accountName, int parentLevel, bool isLastNode)
        {
            _operation = operation;
            _parentLevel = parentLevel;
            _accountName = accountName;
            _parentLevelUniqueId = parentLevelUniqueId;
            _isLastNode = isLastNode;
        }

        public override string ToString()
        {
            // A null string field becomes an empty segment, which the parser reads back as an
            // empty string rather than null. IsLastNode is written as True or False.
            return string.Format("{0}|{1}|{2}|{3}|{4}", ((int)Operation).ToString(), ParentLevelUniqueId, AccountName, Level, IsLastNode);
        }
    }
}
