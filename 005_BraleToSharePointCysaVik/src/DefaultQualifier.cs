namespace BraleTo.SharePoint.CysaVik
{
    using System;
    using System.Collections.Generic;
    using BraleTo.SharePoint.CysaVik.Common;
    using BraleTo.SharePoint.CysaVik.Expressions;

    /// <summary>
    /// Applies the manage-people rules of a data source: a node is qualified (shown) unless one
    /// of the rules evaluates to true for its field values; and tells which fields a group may
    /// not see.
    /// </summary>
    public class DefaultQualifier : IQualifier
    {
        private UserDataSource _dataSource;
        private List<ExpressionBase> _rules;
        private Context _context;

        public DefaultQualifier(UserDataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public UserDataSource DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                _rules = null;
            }
        }

        public bool IsNodeQualified(ProfileNode node)
        {
            if (node == null)
            {
                return false;
            }

            LoadRules();
            _context.FieldValues = node.FieldValues;
            foreach (ExpressionBase rule in _rules)
            {
                object result;
                try
                {
                    result = rule.Evaluate();
                }
                catch (InvalidCastException)
                {
                    // A value that does not convert to the rule's type does not match it.
                    continue;
                }

                if (result is bool && (bool)result)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsFieldRestricted(string groupName, Field field)
        {
            return field != null && FieldManager.ReadFields(_dataSource, groupName, null)
                .Exists(name => name.Equals(field.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Parses the data source's rules once; all of them share one context whose field values
        /// are set per node.
        /// </summary>
        private void LoadRules()
        {
            if (_rules != null)
            {
                return;
            }

            _context = new Context { DataSource = _dataSource, DataType = DataType.Boolean };
            List<ExpressionBase> rules = new List<ExpressionBase>();
            List<string> expressions = PeopleManager.GetExpressions(_dataSource);
            if (expressions != null)
            {
                Parser parser = new Parser(_context);
                foreach (string polish in expressions)
                {
                    if (string.IsNullOrEmpty(polish))
                    {
                        continue;
                    }

                    try
                    {
                        rules.Add(parser.Parse(polish));
                    }
                    catch (Exception ex)
                    {
                        // A stored rule that does not parse hides nobody; it is logged.
                        Utilities.LogException(ex, typeof(DefaultQualifier));
                    }
                }
            }

            _rules = rules;
        }
    }
}
