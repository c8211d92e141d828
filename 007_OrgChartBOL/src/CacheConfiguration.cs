using System;
using OrgChart_DAL.Enumeration;

namespace OrgChart_BOL
{
    /// <summary>
    /// Simple class containing cache confguration.
    /// </summary>
    [Serializable]
    public class CacheConfiguration
    {
        #region Private Members
        /// <summary>
        /// Values are fixed at construction; there are no setters, so a change needs a new
        /// instance.
        /// </summary>
        private bool _bIsCachingRequired;
        private bool _bIsCacheOnlyDefaultView;
        private CacheTimeUnit _enumCacheTimeUnit;
        #endregion

        #region Public Proeprties
        /// <summary>
        /// This is the public property which specifies whether caching is required or not.
        /// </summary>
        public bool IsCachingRequired
        {
            get
            {
                return _bIsCachingRequired;
            }
        }
        /// <summary>
        /// This is the public property which specifies whether we need to cache only default views or all views
        /// </summary>
        public bool IsCacheOnlyDefaultView
        {
            get
            {
                return _bIsCacheOnlyDefaultView;
            }
        }
        /// <summary>
        /// This is the public property which speicfied whether the time unit for caching
        /// </summary>
        public CacheTimeUnit CacheTimeUnit
        {
            get
            {
                return _enumCacheTimeUnit;
            }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Default constructor of the class
        /// </summary>
        public CacheConfiguration()
        {
            // Defaults: caching off, all views eligible, time unit of hours.
            _bIsCachingRequired = false;
            _bIsCacheOnlyDefaultView = false;
            _enumCacheTimeUnit = CacheTimeUnit.Hourly;
        }
        /// <summary>
        /// Another constructor which initializes the member variables for the class
        /// </summary>
        /// <param name="bIsCachingRequired">whether caching is required or not</param>
        /// <param name="bIsCacheOnlyDefaultView">whether to cache all views or only default views</param>
        /// <param name="enumCacheTimeUnit">Specifies Cache timeunit</param>
        public CacheConfiguration(
            bool bIsCachingRequired,
            bool bIsCacheOnlyDefaultView,
            CacheTimeUnit enumCacheTimeUnit)
        {
            // No check ties the arguments together, so the unit and the only-default-view flag are
            // stored even when caching is off.
            _bIsCachingRequired = bIsCachingRequired;
            _bIsCacheOnlyDefaultView = bIsCacheOnlyDefaultView;
            _enumCacheTimeUnit = enumCacheTimeUnit;
        }
        #endregion
    }
}
