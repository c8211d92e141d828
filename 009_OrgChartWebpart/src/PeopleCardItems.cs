using System;

namespace OrgChart_Webpart
{
    /// <summary>
    /// User profile items to be included on Expand People Card Dialog box
    /// </summary>
    [Flags]
    public enum PeopleCardItems
    {
        /// <summary>
        /// Returns the user's account name
        /// </summary>
        AccountName = 1,

        /// <summary>
        /// Returns user's login name
        /// </summary>
        UserName = 2,

        /// <summary>
        /// Returns the user's first name.
        /// </summary>
        FirstName = 4,
     
        /// <summary>
        /// Returns the user's work email address.
        /// </summary>
        WorkEmail = 8,

        /// <summary>
        /// Returns the user's picture URL.
        /// </summary>
        PictureUrl = 16,

        /// <summary>
        /// Returns the user's office location.
        /// </summary>
        Office = 32,

        /// <summary>
        /// Returns the user's department.
        /// </summary>
        Department = 64,
      
        /// <summary>
        /// Returns the user's title.
        /// </summary>
        Title = 128,

        /// <summary>
        /// Returns the user's fax number.
        /// </summary>
        Fax = 256,
        
        /// <summary>
        /// Returns the user's work phone number.
        /// </summary>
        WorkPhone = 512,

        /// <summary>
        /// Returns the user's mobile phone number.
        /// </summary>
        CellPhone = 1024,

        /// <summary>
        /// Returns the user's presence image and is-not-empty link.
        /// </summary>
        OnlinePresence = 2048,
    }
}
