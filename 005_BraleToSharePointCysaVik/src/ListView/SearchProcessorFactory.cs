namespace BraleTo.SharePoint.CysaVik.ListView
{
    class SearchProcessorFactory
    {
        /// <summary>
        /// We need to find out what input type was it: because the way to get the Web Service are different
        /// </summary>
        /// <param name="view"></param>
        /// <param name="accountToCompare"></param>
        /// <param name="qualifier"></param>
        /// <returns></returns>
        internal SearchProcessor GenerateListView(ChartView view, string accountToCompare, IQualifier qualifier)
        {
            // Filter fields are fetched before the switch, so this call happens even for an
            // unknown data source.
            FieldCollection fieldUsedInFilters = PeopleManager.GetFieldsUsedInFilters(view.DataSource);

            switch (view.DataSource)
            {
                case UserDataSource.UserProfile:
                    return new UserProfileSearch(view, accountToCompare, qualifier, fieldUsedInFilters);
                case UserDataSource.SharePointList:
                    //this parameter's value is not necessary in SPList Mode
                    return new SPListSearch(view, accountToCompare, qualifier, fieldUsedInFilters);
                // An unknown data source yields null, so callers must check the result.
                default:
                    return null;
            }
        }
    }
}
