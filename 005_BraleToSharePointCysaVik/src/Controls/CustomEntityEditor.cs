/*
 * Implements a department picker editor for SharePoint. It validates or searches the typed text
 * against department names and picks the browse dialog type on load. Profile departments are used
 * only when Utilities.IsMossInstalled reports MOSS and the DataSource property is also
 * UserProfile. In every other case departments come from the list at UserInfoListUrl. DataSource
 * and UserInfoListUrl are backed by static fields, so a value set on one editor is seen by every
 * instance in the application domain. Errors in each override are written to the trace log instead
 * of being thrown.
 */
using BraleTo.SharePoint.CysaVik.Common;
using BraleTo.SharePoint.CysaVik.Data;
using Microsoft.SharePoint.WebControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using Microsoft.SharePoint;

namespace BraleTo.SharePoint.CysaVik.Controls
{
    public class CustomEntityEditor : EntityEditorWithPicker
    {
        private static UserDataSource _dataSource;
        private static string _userInfoListUrl;
        /// <summary>
        /// Marks that _isMossInstalled has already been read from Utilities.IsMossInstalled, so
        /// that lookup happens once per instance.
        /// </summary>
        private bool _isMossInstalledAssigned;
        private bool _isMossInstalled;

        public string UserInfoListUrl
        {
            get
            {
                return _userInfoListUrl;
            }
            set
            {
                _userInfoListUrl = value;
            }
        }

        public UserDataSource DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                _dataSource = value;
            }
        }

        public bool IsMossInstalled
        {
            get
            {
                if (!_isMossInstalledAssigned)
                {
                    _isMossInstalled = Utilities.IsMossInstalled;
                    _isMossInstalledAssigned = true;
                }
                return _isMossInstalled;
            }
            set
            {
                _isMossInstalled = value;
            }
        }

        /// <summary>
        /// Yields UserProfile when MOSS is present and SharePointList otherwise, filling the same
        /// cached flag that IsMossInstalled uses.
        /// </summary>
        private UserDataSource DefaultDataSource
        {
            get
            {
                if (!_isMossInstalledAssigned)
                {
                    _isMossInstalled = Utilities.IsMossInstalled;
                    _isMossInstalledAssigned = true;
                }
                if (_isMossInstalled)
                {
                    return UserDataSource.UserProfile;
                }
                return UserDataSource.SharePointList;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            try
            {
                base.OnInit(e);
              
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);
                if (DefaultDataSource == UserDataSource.UserProfile)
                {
                    if (DataSource == UserDataSource.UserProfile)
                    {
                        // The profile-backed dialog is used only when both the default and the
                        // configured source are UserProfile.
                        PickerDialogType = typeof(CustomPickerDialog);
                    }
                    else // If SharePoint List
                    {
                        // Building this dialog passes _userInfoListUrl to
                        // CustomQueryControlListData, which keeps it in a static field. A dialog
                        // later built with the parameterless constructor for PickerDialogType
                        // therefore searches the same list. Only the type of this instance is
                        // kept.
                        var obj = new CustomPickerDialogListData(_userInfoListUrl);
                        PickerDialogType = obj.GetType();
                    }
                }
                else // SharePoint List
                {
                    var obj = new CustomPickerDialogListData(_userInfoListUrl);
                    PickerDialogType = obj.GetType();
                }
              
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

       

        /// <summary>
        /// Turns every row that GetMultipMatches returns for the unresolved text into a resolved
        /// entity keyed by its department value. On failure the error is traced and null is
        /// returned.
        /// </summary>
        protected override PickerEntity[] ResolveErrorBySearch(string unresolvedText)
        {
            try
            {
                List<PickerEntity> entities = new List<PickerEntity>();

                DataTable multipleMatches = GetMultipMatches(unresolvedText);
                foreach (DataRow row in multipleMatches.Rows)
                {
                    var matchEntity = new PickerEntity();

                    matchEntity.DisplayText = row["department"].ToString();
                    matchEntity.Key = row["department"].ToString();
                    matchEntity.IsResolved = true;

                    entities.Add(matchEntity);
                }

                return entities.ToArray();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        public override PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            try
            {
                DataTable matches = GetMultipMatches(needsValidation.Key);

                // A null table or an empty one leaves the entity unresolved. Otherwise only the
                // first column of the first row is compared with the key, ignoring case. For key
                // "sales" and rows "Sales" and "Sales Ops", the entity resolves as it is. For key
                // "Sal" it stays unresolved and both rows are offered in MultipleMatches.
                if (matches != null && matches.Rows.Count > 0)
                {
                    // if there is an exact match ...just return the 
                    // entity with resolved status to true
                    if (needsValidation.Key.Equals(matches.Rows[0][0].ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        needsValidation.IsResolved = true;
                        return needsValidation;
                    }
                    // if only partial matches came back...add them the 
                    // MultipleMatches property so the user 
                    // can choose a more specific match.
                    needsValidation.IsResolved = false;

                    foreach (DataRow row in matches.Rows)
                    {
                        PickerEntity match = new PickerEntity();

                        match.DisplayText = row["department"].ToString();
                        match.Key = row["department"].ToString();
                        match.IsResolved = true;

                        needsValidation.MultipleMatches.Add(match);
                    }

                    return needsValidation;
                }
                else
                {
                    needsValidation.IsResolved = false;
                    return needsValidation;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }


        /// <summary>
        /// Chooses the lookup by the same rule as OnLoad and always searches within the current
        /// site collection URL.
        /// </summary>
        private DataTable GetMultipMatches(string matchName)
        {
            string webUrl = SPContext.Current.Site.Url;
            if (DefaultDataSource == UserDataSource.UserProfile)
            {
                if (DataSource == UserDataSource.UserProfile)
                {
                    return UserProfileData.GetMatchingDepartments(webUrl, matchName);
                }
                return ListOperations.GetMatchingDepartments(webUrl, matchName, _userInfoListUrl);
            }

            return ListOperations.GetMatchingDepartments(webUrl, matchName, _userInfoListUrl);
        }

        /// <summary>
        /// Walks up the Parent chain to a control whose exact runtime type equals parentType, so
        /// subclasses do not match. Reaching the top throws with the localized
        /// PeoplePicker_NoControl message.
        /// </summary>
        private Control GetParentOfType(Control childControl, Type parentType)
        {
            Control ctrl = childControl.Parent;

            while (ctrl != null && ctrl.GetType() != parentType)
            {
                ctrl = ctrl.Parent;
            }

            if (ctrl != null && ctrl.GetType() == parentType)
            {
                return ctrl;
            }

            throw new Exception(Utilities.GetLocalizedString("PeoplePicker_NoControl"));
        }

        /// <summary>
        /// Registers the trace provider, writes the exception against this type and unregisters it
        /// again, so each call stands on its own.
        /// </summary>
        private static void HandleException(Exception ex)
        {
            TraceProvider.RegisterTraceProvider();
            TraceProvider.WriteTrace(ex, typeof(CustomEntityEditor));
            TraceProvider.UnregisterTraceProvider();
        }
    }
}
